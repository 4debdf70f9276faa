// Stand-in for plug-in namespaces the files import but use nothing from: one placeholder type each so the `using` compiles.
namespace ArabicSupport { public static class ArabicSupportPlaceholder { } }
namespace Battlehub.RTEditor { public static class RTEditorPlaceholder { } }
namespace PopupDialog { public static class PopupDialogPlaceholder { } }
namespace FullInspector { public static class FullInspectorPlaceholder { } }
namespace Common.Game { public static class CommonGamePlaceholder { } }
namespace Assets.Scripts.GameSteps { public static class GameStepsPlaceholder { } }
namespace LegoApiRequests { public static class RequestsPlaceholder { } }
namespace BezierSolution { public static class BezierSolutionPlaceholder { } }
namespace DG.Tweening { public static class TweeningPlaceholder { } }
