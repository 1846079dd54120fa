/*
 * Loads the saved light/dark theme flag, flips and saves it on toggle, and passes each value to
 * MauiProgram.AplicarTemaBarraWindows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Storage; // Para leer y guardar el tema visual del usuario

namespace ValnoRio.Components.Layout;

public partial class MainLayout : LayoutComponentBase
{
    internal const string PrefTemaKey = "vk_tema_claro";

    // False = modo oscuro (predeterminado), True = modo claro.
    private bool EsModoClaro = false;

    protected override void OnInitialized()
    {
        try
        {
            // If reading the preference throws, the layout falls back to dark mode instead of
            // failing to initialize.
            EsModoClaro = Preferences.Default.Get(PrefTemaKey, false);
        }
        catch
        {
            EsModoClaro = false;
        }

        MauiProgram.AplicarTemaBarraWindows(EsModoClaro);
    }

    private void AlternarTema()
    {
        EsModoClaro = !EsModoClaro;

        try
        {
            // A failed save is ignored, so the toggle still applies now but the next start reads
            // the old value.
            Preferences.Default.Set(PrefTemaKey, EsModoClaro);
        }
        catch { }

        MauiProgram.AplicarTemaBarraWindows(EsModoClaro);
    }

    private bool EsWindows => true;
}
