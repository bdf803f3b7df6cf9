/*
 * Holds a string name paired with a value of any type T, set through the properties or the
 * two-argument constructor.
 */
namespace BRIMEBEX.BusinessEntity
{
    public class NameValuePair<T>
    {
        #region Properties
        public string Name { get; set; }
        public T Value { get; set; }
        #endregion

        #region Ctors
        public NameValuePair()
        { }

        public NameValuePair(string name, T value)
        {
            Name = name;
            Value = value;
        }
        #endregion
    }
}
