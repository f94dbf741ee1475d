/*
 * Creates, deletes and looks up IIS application pools through ADSI, under the local W3SVC AppPools
 * container. Create and Delete each call Find first. Find rebuilds the whole pool list through
 * GetAvailableApplicationPools, so every existence check reads the metabase again. A name clash or
 * a missing pool throws IisException before anything is changed.
 */
using System.DirectoryServices;
using System.Linq;
using ActiveDs;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    public class IisApplicationPool
    {
        /// <summary>
        /// The pool name serves both as the metabase child key and as the value Find matches
        /// exactly.
        /// </summary>
        public string Name { get; set; }

        public IisApplicationPool(string name)
        {
            Name = name;
        }

        public void Create()
        {
            if( Find( Name ) != null )
            {
                throw new IisException( "Application pool with specified name already exists." );
            }

            var appPoolsDirectoryEntry = new DirectoryEntry( "IIS://LocalHost/W3SVC/AppPools" );
            var appPoolsContainer = (IADsContainer)appPoolsDirectoryEntry.NativeObject;
            // The new pool exists only in memory until SetInfo runs, and the Put calls below stage
            // its properties as strings.
            var appPool = (IADs)appPoolsContainer.Create( "IIsApplicationPool", Name );

            appPool.Put( "Win32Error", "0" );
            appPool.Put( "PeriodicRestartTime", "0" );
            appPool.Put( "PeriodicRestartRequests", "0" );
            appPool.Put( "PingingEnabled", "0" );
            appPool.Put( "IdleTimeout", "0" );
            appPool.Put( "RapidFailProtection", "0" );
            appPool.Put( "AppPoolState", "2" );
            appPool.Put( "AppPoolAutoStart", "1" );
            // Commits the staged pool and its properties to the metabase, and without this call
            // nothing is saved.
            appPool.SetInfo();
        }

        public void Delete()
        {
            if( Find( Name ) == null )
            {
                throw new IisException( "Application pool with specified name does not exist." );
            }

            var appPoolsDirectoryEntry = new DirectoryEntry( "IIS://LocalHost/W3SVC/AppPools" );
            var appPoolsContainer = (IADsContainer)appPoolsDirectoryEntry.NativeObject;
            appPoolsContainer.Delete( "IIsApplicationPool", Name );
        }

        public static IisApplicationPool Find( string name )
        {
            IisApplicationPoolCollection availablePools = GetAvailableApplicationPools();

            // String == is ordinal and case-sensitive, so "Pool1" does not match "pool1", and null
            // is returned when no pool matches.
            return availablePools.Where( p => p.Name == name )
                .FirstOrDefault();
        }

        public static IisApplicationPoolCollection GetAvailableApplicationPools()
        {
            var pools = new IisApplicationPoolCollection();

            var appPoolsDirectoryEntry = new DirectoryEntry( "IIS://localhost/w3svc/AppPools" );

            foreach( DirectoryEntry child in appPoolsDirectoryEntry.Children )
            {
                // Skips any child of AppPools whose schema class is not an application pool.
                if( child.SchemaClassName == "IIsApplicationPool" )
                    pools.Add( new IisApplicationPool( child.Name ) );
            }

            return pools;
        }
    }
}
