/*
 * Audit sink with two message-writing methods and an error-count increment.
 */
namespace Zaldatec.Catalog
{
    public interface IAuditing
    {
        void Write(string Message);
        void WriteLine(string Message);
        void IncrementErrors();
    }
}
