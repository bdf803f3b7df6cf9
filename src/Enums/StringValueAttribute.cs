/*
 * Attribute that carries one string, set once in its constructor and read back through Value; no
 * usage restriction is declared, so it can be applied to any target.
 */
using System;

namespace BRIMEBEX.Enums {
    public sealed class StringValueAttribute : Attribute {
        #region Private Fields

        private string _value;

        #endregion

        #region Constructors

        public StringValueAttribute(string value) {
            _value = value;
        }

        #endregion

        #region Public Properties

        public string Value {
            get { return _value; }
        }

        #endregion
    }
}
