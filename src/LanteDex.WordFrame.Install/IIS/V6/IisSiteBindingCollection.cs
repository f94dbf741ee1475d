/*
 * A list of site bindings whose text form joins each binding's own text with line breaks and no
 * trailing newline.
 */
namespace LanteDex.WordFrame.Install.IIS.V6
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class IisSiteBindingCollection : List<IisSiteBinding>
    {
        public override string ToString()
        {
            StringBuilder bindings = new StringBuilder();
            for (int i = 0; i < this.Count; i++)
            {
                // Only bindings before the last get a line break, so two bindings give exactly
                // one.
                if (i < (this.Count - 1))
                    bindings.AppendLine(this[i].ToString());
                else
                    bindings.Append(this[i].ToString());
            }
            return bindings.ToString();
        }

        public IisSiteBindingCollection() : base() { }
    }
}
