/*
 * A plain list of IisSite objects with no added behaviour.
 */
namespace LanteDex.WordFrame.Install.IIS.V6
{
    using System.Collections.Generic;

    public class IisSiteCollection : List<IisSite>
    {
        public IisSiteCollection() : base() { }
    }
}
