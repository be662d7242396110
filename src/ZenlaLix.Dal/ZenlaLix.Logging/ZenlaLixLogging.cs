// The namespace the Dal's context imports for its logging; the Dal logs through NLog directly.
namespace ZenlaLix.Logging
{
}
