/*
 * Result codes pairing a number with a message; code 0 reports success and -1 reports failure.
 */
namespace MyMemory.API
{
    public class ErrorCodeUI
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string data;

        /// <summary>
        /// Sets data on this instance and returns it for chaining; called on a static code it
        /// changes the one shared object that every caller sees.
        /// </summary>
        public ErrorCodeUI addData (string data)
        {
            this.data = data;
            return this;
        }


        public static ErrorCodeUI code_0 = new ErrorCodeUI()
        {
            Code = 0,
            Message = "Successfully"
        };


        public static ErrorCodeUI code_error_try = new ErrorCodeUI()
        {
            Code = -1,
            Message = "Failures"
        };
    }
}
