// Namespaces that files of this tree import although no type of this tree lives in them.

namespace SolvaTra.Common.Utilities.Extensions
{
}

namespace SolvaTra.Common.OsUtilities
{
}


namespace SolvaTra.Common.Util
{
}

namespace SolvaTra.Common.Interfaces.Ribbon
{
}
