/*
 * Declares paired registerUiResultCallback and unregisterUiResultCallback methods that take no
 * arguments.
 */
using DalvaTro.Model;

namespace DalvaTro.View
{
    public interface IUiCallback
    {
        void registerUiResultCallback();

        void unregisterUiResultCallback();
    }
}
