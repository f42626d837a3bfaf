/*
 * Registration kinds, where Exists shares Registration's value and compares equal.
 */
namespace Peldatro
{
    public enum RegistrationState
    {
        Registration,
        Unregistration,
        Exists = Registration
    };
}
