// Namespaces that the element files import and that hold nothing of their own here.
namespace PMSIO60
{
}

namespace Channels.Themes
{
}
