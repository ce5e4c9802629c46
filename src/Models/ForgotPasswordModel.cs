/*
 * Carries a single Email string, with no check on its form.
 */
namespace SmartSensor.Models
{
    public class ForgotPasswordModel
    {
        public string Email { get; set; }
    }
}
