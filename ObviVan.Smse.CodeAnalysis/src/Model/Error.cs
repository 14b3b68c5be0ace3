/*
 * Carries one error's message and integer severity, usable by reference across application
 * domains.
 */
using System;
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis.Model{
    public class Error : MarshalByRefObject, IError{
        public Error() { }

        public Error(int severity, string message){
            Message = message;
            Severity = severity;
        }

        /// <summary>
        /// A message given without a severity gets severity 9.
        /// </summary>
        public Error(string message) : this(9, message) { }

        #region Implementation of IError

        public string Message { get; set; }
        public int Severity { get; set; }

        #endregion
    }
}
