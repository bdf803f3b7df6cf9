/*
 * Base class for business process controllers. It carries an optional application key and gives
 * derived classes an empty Dispose to override. Derived classes can call
 * EnsureApplicationKeyExists to require the key before doing work.
 */
using System;

namespace BRIMEBEX.BusinessProcessController
{
        /// <summary>
        /// A means for all other BPC classes to have a base class from which to derive.
        /// </summary>
        public abstract class BusinessProcessControllerBase :
                                System.IDisposable
        {
 
                public BusinessProcessControllerBase() {}

                public BusinessProcessControllerBase(string applicationKey)
                {
                        _applicationKey = applicationKey;
                }

                /// <summary>
                /// The key starts empty, so a controller built with the parameterless constructor
                /// fails EnsureApplicationKeyExists until ApplicationKey is set.
                /// </summary>
                private string _applicationKey = "";

                /// <summary>
                /// Calling applications can use to pass cursory authenticity against 
                /// the runtime, security, and tracking dbs.
                /// </summary>
                public string ApplicationKey
                {
                        get { return _applicationKey; }              
                        set { _applicationKey = value; }
                }
                
                /// <summary>
                /// Dispose is virtual and empty, so derived controllers can release their own
                /// resources, and any controller works in a using block.
                /// </summary>
                public virtual void Dispose(){}
                

                protected void EnsureApplicationKeyExists()
                {
                        if (string.IsNullOrEmpty(_applicationKey)){
                                throw new System.MissingFieldException("ApplicationKey not set.");
                        }
                }
        }
}
