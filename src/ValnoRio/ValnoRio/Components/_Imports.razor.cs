using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using ValnoRio;
using ValnoRio.Components;

namespace ValnoRio.Components;

public class _Imports
{
    protected void Execute()
    {
    }
}
