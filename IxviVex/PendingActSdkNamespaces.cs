// TEMPORARY, until the Act! SDK stand-in (stubs/Act.Framework, issue 3) lands; delete this file then.
// The Graph files import these Act! SDK namespaces (one type each makes them exist); the only SDK type
// they use is the enum Act.Framework.Serialization.SerializationFramework.
namespace Act.Framework { internal static class PendingIssue3 { } }
namespace Act.Framework.DevTools { internal static class PendingIssue3 { } }
namespace Act.Framework.Graph { internal static class PendingIssue3 { } }
namespace Act.Framework.OutlookObjects { internal static class PendingIssue3 { } }
namespace Act.Framework.Serialization { public enum SerializationFramework { TextJSONSerialize } }
namespace Act.Shared { internal static class PendingIssue3 { } }
namespace Act.Shared.Collections { internal static class PendingIssue3 { } }
namespace Act.Data { internal static class PendingIssue3 { } }
namespace Act.Data.Entities { internal static class PendingIssue3 { } }
