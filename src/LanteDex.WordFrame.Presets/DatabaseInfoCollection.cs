/*
 * Serializable list of DatabaseInfo entries, adding no members of its own.
 */
using System;
using System.Collections.Generic;

namespace LanteDex.WordFrame.Presets
{
    /// <summary>
    /// DatabaseInfo is also marked Serializable, so its entries serialize along with the list.
    /// </summary>
    [Serializable]
    public class DatabaseInfoCollection : List<DatabaseInfo>
    {
    }
}
