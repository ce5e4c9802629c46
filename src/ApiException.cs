using System;
using System.Collections.Generic;

namespace SmartSensor
{
    /// <summary>
    /// A refused request, with every error message the server gave.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(List<string> errors) : base(string.Join(Environment.NewLine, errors))
        {
            Errors = errors;
        }

        public List<string> Errors { get; }
    }
}
