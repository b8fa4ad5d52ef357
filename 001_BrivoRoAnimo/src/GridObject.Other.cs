using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo
{
    public partial class GridObject
    {
        
    }
}
