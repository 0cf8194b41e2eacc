/*
 * Authentication choice with fixed values: Integrated is 0, UserNamePassword 1.
 */
namespace Zaldatec.Catalog
{
    public enum AuthenticationMethod
    {
        Integrated = 0,
        UserNamePassword = 1
    }
}
