#!/bin/sh
# Prepara lo que necesitan las pruebas: xdg-open (las exportaciones abren el archivo con él) y la base
# valnorio_pruebas recién creada con el esquema.
set -e
cd "$(dirname "$0")/.."
command -v xdg-open >/dev/null || { apt-get update && apt-get install -y xdg-utils; }
stubs/Supabase/base-de-datos.sh valnorio_pruebas --nueva
