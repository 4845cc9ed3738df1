// No type of this namespace is used; AdvInstProjectNode only names it in a using directive.
namespace Selbedex.AdvInstExtUtils.UIBlockingNotification
{
}
