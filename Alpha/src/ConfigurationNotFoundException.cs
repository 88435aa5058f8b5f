/*
 * Exception whose message puts a fixed Chinese text, saying the configuration file cannot be
 * found, before the base message.
 */
using System;

namespace Alpha
{
    public class ConfigurationNotFoundException : Exception
    {
        public override string Message
        {
            get
            {
                return "无法找到配置文件" + base.Message;
            }
        }
    }
}
