// Stand-ins for outside products that this project names only in `using` lines: Rewired (input),
// NaughtyAttributes (inspector attributes) and TextureArrayInspector. A namespace with no type is not seen
// from another assembly, so each holds one internal marker class and nothing else.
namespace Rewired { internal class Namespace { } }
namespace Rewired.ControllerExtensions { internal class Namespace { } }
namespace Rewired.Integration.UnityUI { internal class Namespace { } }
namespace RewiredConsts { internal class Namespace { } }
namespace NaughtyAttributes { internal class Namespace { } }
namespace TextureArrayInspector { internal class Namespace { } }
