#!/bin/sh
# Inicia ValnoRio en esta máquina con sus stand-ins: la base de datos de Supabase en PostgreSQL, la API de
# Conciliación del BDV y la app, cuya ventana se abre en el navegador en la dirección que imprime al arrancar.
set -e
cd "$(dirname "$0")/.."
command -v xdg-open >/dev/null || { apt-get update && apt-get install -y xdg-utils; }
stubs/Supabase/base-de-datos.sh valnorio
dotnet build ValnoRio.sln -nologo -v q

# Las exportaciones van a Documentos/ValnoRio_Reportes (carpeta que Windows siempre tiene) y se abren con xdg-open
mkdir -p "$HOME/Documents"
export BDV_CONCILIACION_URL=http://127.0.0.1:5010/getMovement
dotnet stubs/BdvConciliacion/bin/Debug/net10.0/BdvConciliacion.dll --urls http://127.0.0.1:5010 &
bdv=$!
trap 'kill $bdv' EXIT INT TERM
ASPNETCORE_URLS=${ASPNETCORE_URLS:-http://127.0.0.1:5000} dotnet stubs/WindowsShell/bin/Debug/net10.0/WindowsShell.dll
