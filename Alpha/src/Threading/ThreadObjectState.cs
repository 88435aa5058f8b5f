/*
 * Gives a list of objects its own name, adding no members to List<Object>.
 */
using System;
using Alpha.Generic;
using System.Collections.Generic;

namespace Alpha.Threading
{
    public class ThreadObjectState:List<Object>
    {
    }
}
