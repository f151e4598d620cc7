/*
 * Pairs a type name with a value, held either as text or as a typed value.
 */
namespace BusinessObjects.BusinessObjects
{
    public class DynamicProperty
    {
        public string type;
        public string value;
    }

    public class TDynamicProperty<T>
    {
        public string type;
        public T value;
    }
}
