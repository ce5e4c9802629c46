/*
 * Wraps a single string, ValueText, with no other state or logic.
 */
namespace SmartSensor.Models
{
    public class TermsAndConditionViewModel
    {
        public string ValueText { get; set; }
    }
}
