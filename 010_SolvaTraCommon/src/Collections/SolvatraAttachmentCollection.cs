/*
 * A named list type for attachments that adds nothing beyond List.
 */
using System.Collections.Generic;
using SolvaTra.Common.Objects;
namespace SolvaTra.Common.Collections
{
    public class SolvatraAttachmentCollection : List<SolvaTraAttachment> {}
}
