#!/bin/sh
# Inicia ValnoRio en esta máquina con sus stand-ins: la base de datos de Supabase en PostgreSQL, la API de
# Conciliación del BDV y la app, cuya ventana se abre en el navegador en la dirección que imprime al arrancar.
set -e
cd "$(dirname "$0")/.."
stubs/Supabase/base-de-datos.sh valnorio
dotnet build ValnoRio.sln -nologo -v q

export BDV_CONCILIACION_URL=http://127.0.0.1:5010/getMovement
dotnet stubs/BdvConciliacion/bin/Debug/net10.0/BdvConciliacion.dll --urls http://127.0.0.1:5010 &
bdv=$!
trap 'kill $bdv' EXIT INT TERM
ASPNETCORE_URLS=${ASPNETCORE_URLS:-http://127.0.0.1:5000} dotnet stubs/WindowsShell/bin/Debug/net10.0/WindowsShell.dll
