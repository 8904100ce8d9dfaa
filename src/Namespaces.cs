// Namespaces that files import and take nothing from.
namespace Game.Common { class Placeholder {} }
namespace ZenmeNix.Logger { class Placeholder {} }
