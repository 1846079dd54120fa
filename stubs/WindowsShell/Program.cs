// Stand-in del Main que WinUI genera a partir de App.xaml: arranca la aplicación WinUI de ValnoRio.
// La ventana se abre en un navegador: la dirección se imprime al arrancar.
Microsoft.UI.Xaml.Application.Start(_ => new ValnoRio.WinUI.App());
