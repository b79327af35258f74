/*
 * Records the outcome of one operation: validity, errors, warnings and a resulting value. A Result
 * can also hold child step Results, which GetStepValue looks up by operation name.
 */
using System.Collections.Generic;

namespace ZatcaCLR
{
    public class Result
    {
        private string name;
        private string operation;
        private bool isValid;
        private string resultedValue;
        private List<Result> steps;
        private string signedXml;

        public Result(string operation) : this()
        {
            this.operation = operation;
        }

        /// <summary>
        /// Builds the operation name from a null-terminated byte string, for callers that hold only
        /// a pointer. It needs an unsafe context.
        /// </summary>
        public unsafe Result(sbyte* operation) : this()
        {
            this.operation = new string(operation);
        }

        /// <summary>
        /// These field initializers run for every constructor, so Errors and Warnings are never
        /// null unless reflection or unsafe code replaces them.
        /// </summary>
        private List<string> _errors = new List<string>();

        private List<string> _warnings = new List<string>();

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                isValid = value;
            }
        }

        public List<string> Errors
        {
            get
            {
                return this._errors;
            }
        }
        public List<string> Warnings
        {
            get
            {
                return this._warnings;
            }
        }
        public string ResultedValue
        {
            get
            {
                return resultedValue;
            }
            set
            {
                resultedValue = value;
            }
        }

        /// <summary>
        /// The setter may replace the list with null, which GetStepValue checks for.
        /// </summary>
        public List<Result> Steps
        {
            get
            {
                return steps;
            }
            set
            {
                steps = value;
            }
        }

        public string SignedXml
        {
            get
            {
                return signedXml;
            }
            set
            {
                signedXml = value;
            }
        }

        /// <summary>
        /// Returns the first step whose Operation matches. Gives an empty string when Steps is null,
        /// nothing matches, or the matched value is null.
        /// </summary>
        public string GetStepValue(string name)
        {
            if (steps != null)
            {
                foreach (var item in steps)
                {
                    // The argument is compared with each step's Operation, not its Name, and on
                    // duplicates the first step added wins.
                    if (item.operation == name)
                    {
                        var value = item.resultedValue;
                        return value != null ? value : "";
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Both other constructors chain here, so Steps always starts as an empty list.
        /// </summary>
        public Result() 
        {
            this.steps = new List<Result>();
        }
    }
}
