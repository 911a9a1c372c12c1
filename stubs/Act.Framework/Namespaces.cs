// Stand-in for the Act! .NET SDK: namespaces that the product's files import but whose types they don't use.
// A namespace exists only with a type in it: each gets an internal marker.
namespace Act.Aggregation { internal static class Namespace { } }
namespace Act.Data { internal static class Namespace { } }
namespace Act.Data.Entities { internal static class Namespace { } }
namespace Act.Database { internal static class Namespace { } }
namespace Act.Framework.Actions { internal static class Namespace { } }
namespace Act.Framework.Collections { internal static class Namespace { } }
namespace Act.Framework.Configuration { internal static class Namespace { } }
namespace Act.Framework.DevTools { internal static class Namespace { } }
namespace Act.Framework.Entities { internal static class Namespace { } }
namespace Act.Framework.Forms { internal static class Namespace { } }
namespace Act.Framework.Graph { internal static class Namespace { } }
namespace Act.Framework.ImpersonationLib { internal static class Namespace { } }
namespace Act.Framework.MutableFields { internal static class Namespace { } }
namespace Act.Framework.OutlookObjects { internal static class Namespace { } }
namespace Act.Framework.Relationships { internal static class Namespace { } }
namespace Act.Framework.Reports { internal static class Namespace { } }
namespace Act.Framework.RestAPI { internal static class Namespace { } }
namespace Act.Framework.Rules { internal static class Namespace { } }
namespace Act.Framework.Service { internal static class Namespace { } }
namespace Act.Framework.Subscriptions { internal static class Namespace { } }
namespace Act.Framework.Utility { internal static class Namespace { } }
namespace Act.Shared { internal static class Namespace { } }
namespace Act.Shared.ADAPI { internal static class Namespace { } }
namespace Act.Shared.Configuration { internal static class Namespace { } }
namespace Act.Shared.Diagnostics { internal static class Namespace { } }
namespace Act.Shared.Extensions { internal static class Namespace { } }
namespace Act.Shared.Logging { internal static class Namespace { } }
namespace Act.Framework.Serialization { public enum SerializationFramework { BinarySerialize, TextJSONSerialize } }
