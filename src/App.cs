/*
 * Builds the app's single window: a page whose content is a BlazorWebView that loads
 * wwwroot/index.html and mounts the Routes component on the #app element.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace ValnoRio;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        var blazorWebView = new BlazorWebView { HostPage = "wwwroot/index.html" };
        blazorWebView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Components.Routes) });
        return new Window(new ContentPage { Content = blazorWebView });
    }
}
