/*
 * Empty generic base with only a public parameterless constructor.
 */
using Alpha.DataBase.ORM.Attributes;

namespace Alpha.DataBase.ORM
{
    public class EntityBase<T>
    {
        public EntityBase()
        {
        }
    }
}
