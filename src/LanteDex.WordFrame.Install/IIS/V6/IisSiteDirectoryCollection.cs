/*
 * Gives a list of IisSiteDirectory objects its own type name and adds no members.
 */
using System.Collections.Generic;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    public class IisSiteDirectoryCollection : List<IisSiteDirectory>
    {
    }
}
