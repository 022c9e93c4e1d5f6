#!/usr/bin/env bash
# Setup for the stand-in wallpaper server (server.py), as root: points the download hosts at this
# machine (the files host at the IPv6 loopback, the store host at 127.0.0.1), and makes a
# certificate for both names in the folder given as the only argument, which Mono then trusts.
set -euo pipefail
folder=$1
mkdir -p "$folder"
grep -q " files.wallpaper.example$" /etc/hosts || echo "::1 files.wallpaper.example" >> /etc/hosts
grep -q " store.wallpaper.example$" /etc/hosts || echo "127.0.0.1 store.wallpaper.example" >> /etc/hosts
if [ ! -f "$folder/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=wallpaper.example" \
        -addext "subjectAltName=DNS:files.wallpaper.example,DNS:store.wallpaper.example" \
        -keyout "$folder/key.pem" -out "$folder/cert.pem" 2>/dev/null
    # Mono's store names a certificate by its subject's hash: drop one trusted before under it.
    rm -f "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/new-certs/Trust/$(openssl x509 -in "$folder/cert.pem" -noout -subject_hash).0"
fi
cert-sync --user --quiet "$folder/cert.pem"
