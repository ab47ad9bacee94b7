// Stand-in for Syncfusion.Blazor.Notifications' enums, written from the client's calls. Not Syncfusion's code.
namespace Syncfusion.Blazor.Notifications;

public enum MessageSeverity { Normal, Info }
public enum SkeletonType { Text, Circle, Rectangle }
