/*
 * Carries a user's name and initials as plain settable properties.
 */
namespace PortToPort.Services.WebService
{
    public class UserDetailsDto
    {
        public string Name { get; set; }

        public string Initials { get; set; }
    }
}
