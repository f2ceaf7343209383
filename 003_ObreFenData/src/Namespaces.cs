// Namespaces that migrations import (UserVersion_0 and _6: Processing.Security; UserVersion_12: Enities.Enums)
// and that hold no types of their own.
namespace ObreFen.Data.Processing.Security
{
}

namespace ObreFen.Data.Database.Enities.Enums
{
}
