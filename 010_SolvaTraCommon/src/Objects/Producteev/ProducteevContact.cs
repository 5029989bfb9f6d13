/*
 * A contact among the task objects, with an id, a name and an avatar URL built from a base path
 * that the constructor requires to be non-null.
 */
using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevContact : ProducteevObjectBase
    {
        private readonly string _avatarPath;
        
        public ProducteevContact(string id, string name, string avatarPath)
        {
            ArgChecker.AssertArgNotNull(avatarPath, "avatarPath");

            Id = id;
            _avatarPath = avatarPath;
            Name = name;
        }

        public string AvatarUrl { get { return String.Format("{0}small.png", _avatarPath); } }

        public override bool IsContact
        {
            get { return true; }
        }
    }
}
