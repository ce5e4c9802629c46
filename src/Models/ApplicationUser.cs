/*
 * Carries an email, a password and a confirmation of it, all strings.
 */
namespace SmartSensor.Models
{
    public class ApplicationUser
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
