/*
 * Gives a list of IisApplicationPool objects its own type name and adds no members.
 */
using System.Collections.Generic;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    public class IisApplicationPoolCollection : List<IisApplicationPool>
    {
    }
}
