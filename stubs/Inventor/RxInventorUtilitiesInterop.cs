// Declaration of the utilities component that starts an Inventor application for the Inventor
// Advanced MBD import (called members only). No such component is installed here.
namespace RxInventorUtilitiesInterop
{
    public interface Utilities
    {
        Inventor.Application CreateApplication(string Options);
    }
}
