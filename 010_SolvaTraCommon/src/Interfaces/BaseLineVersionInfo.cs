/*
 * A plain settable holder pairing current file metadata with a prior update token and save time.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Util;
using System;

namespace SolvaTra.Common.Interfaces
{
    public class BaseLineVersionInfo
    {
        public SolvaTraFileMetadata CurrentMetaData { get; set; }

        public string OldUpdateToken { get; set; }

        /// <summary>
        /// Defaults to DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime OldSavedTime { get; set; }
    }
}
