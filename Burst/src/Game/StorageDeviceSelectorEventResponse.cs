/*
 * Declares a three-valued response for a storage device selector event.
 */
#region Using Statements
using System;
#endregion

namespace Burst.Game
{
    #region Enum Define Section
    public enum StorageDeviceSelectorEventResponse
    {
        None, Prompt, Force
    }
    #endregion
}
