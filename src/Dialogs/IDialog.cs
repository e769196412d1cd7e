/*
 * Lets a dialog ask its host to close it with a nullable result.
 */
using System;

namespace RestaurantPOS
{
    public interface IDialog
    {
        event Action<bool?> CloseRequested;
    }
}
