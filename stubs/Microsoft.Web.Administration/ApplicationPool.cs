// Stands in for IIS's Microsoft.Web.Administration: application pools, the "add" entries of <applicationPools>.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement element) : base(element, "add", e => new ApplicationPool(e))
        {
        }

        public ApplicationPool this[string name]
        {
            get { return Find("name", name); }
        }

        public ApplicationPool Add(string name)
        {
            var pool = CreateElement();
            pool.SetAttributeValue("name", name);
            return Add(pool);
        }
    }

    /// <summary>
    /// Unset attributes read as IIS's defaults.
    /// </summary>
    public sealed class ApplicationPool : ConfigurationElement
    {
        /// <summary>
        /// Unlike IIS's ApplicationPool, this stub has no Name property: a pool's name is only its
        /// "name" attribute, which ApplicationPoolCollection.Add writes and the collection's string
        /// indexer matches.
        /// </summary>
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public bool AutoStart
        {
            get { return GetValue("autoStart") != "false"; }
            set { SetAttributeValue("autoStart", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), GetValue("managedPipelineMode") ?? "Integrated"); }
            set { SetAttributeValue("managedPipelineMode", value); }
        }

        public string ManagedRuntimeVersion
        {
            get { return GetValue("managedRuntimeVersion") ?? "v4.0"; }
            set { SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(Child(Element, "processModel")); }
        }
    }

    public sealed class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get { return (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), GetValue("identityType") ?? "ApplicationPoolIdentity"); }
            set { SetAttributeValue("identityType", value); }
        }
    }
}
