using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Extensions;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class GraphAPI
    {
    }
}
