/*
 * Describes progress as a value within a range, with optional text; the parameterless constructor
 * instead signals completion, with IsCompleted true and every other member left at its default.
 */
namespace DorsaTia.Messages
{
    public class ProgressMessage
    {
        public string Message { get; }
        public int Minimum { get; }
        public int Maximum { get; }
        public int Value { get; }
        public bool IsCompleted { get; }
        public ProgressMessage() 
        {
            IsCompleted = true;
        }
        public ProgressMessage(string message, int minimum, int maximum, int value) 
        {
            Message = message;
            Minimum = minimum;
            Maximum = maximum;
            Value = value;
        }
        /// <summary>
        /// Shorter form with Minimum fixed at 0 and Message left null; for example, maximum 10 and
        /// value 4 means 4 within the range 0 to 10.
        /// </summary>
        public ProgressMessage(int maximum, int value) 
        {
            Minimum = 0;
            Maximum = maximum;
            Value = value;
        }
    }
}
