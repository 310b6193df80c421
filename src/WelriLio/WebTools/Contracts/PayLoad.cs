/*
 * Generic wrapper carrying one model object, tagged "payload" in parameter definitions.
 */
namespace WelriLio.WebTools.Contracts
{
    public class PayLoad<T>
    {
        public T Model { get; set; }


        public static PayLoad<T> CreateInstance(T carriedObject)
        {
            return new PayLoad<T>() { Model = carriedObject };
        }

    }
}
