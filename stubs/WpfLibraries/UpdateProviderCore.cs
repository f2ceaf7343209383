/*
 * Stands in for ObreFen.UpdateProvider.Core, the update server's data transfer objects: the
 * release answer to an update check (read with Newtonsoft.Json) and the release channels.
 */
using System;

namespace ObreFen.UpdateProvider.Core
{
    public enum ReleaseType { Main }

    public class ReleaseResponse
    {
        public Version Version { get; set; }
    }
}
