// Namespaces that src files import with `using` but from which nothing is used: they only need to exist.

namespace WorldDefine { internal static class NamespaceHolder { } }
namespace solsania { internal static class NamespaceHolder { } }
namespace com.talnotia.iguitar { internal static class NamespaceHolder { } }
namespace cProtocol.c2s { internal static class NamespaceHolder { } }
namespace VectorUtil { internal static class NamespaceHolder { } }
namespace Utilities { internal static class NamespaceHolder { } }
namespace MissileUniverse { internal static class NamespaceHolder { } }
namespace LorraVel { internal static class NamespaceHolder { } }
namespace GameLibrary { internal static class NamespaceHolder { } }
namespace FrameConfigDefine { internal static class NamespaceHolder { } }
namespace ClientDataModel { internal static class NamespaceHolder { } }
namespace ChordInfo { internal static class NamespaceHolder { } }
namespace BITTimelineVideo { internal static class NamespaceHolder { } }
namespace BITBranch { internal static class NamespaceHolder { } }
namespace AudioEditor { internal static class NamespaceHolder { } }
namespace Assets.Scripts.GameController { internal static class NamespaceHolder { } }
namespace Assets.Scripts.Common { internal static class NamespaceHolder { } }
namespace ApkBuilder { internal static class NamespaceHolder { } }
