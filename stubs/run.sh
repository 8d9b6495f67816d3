#!/bin/bash
# Starts the stand-ins on this machine, then the tests (bash stubs/run.sh test) or the program (bash stubs/run.sh):
# MariaDB with ebdb, the portal stand-in on 127.0.0.1:8085 and the UPS stand-in on run/COM3.
set -e
cd "$(dirname "$0")/.."
PORTAL=http://127.0.0.1:8085
DB="Server=127.0.0.1;Database=ebdb;Uid=ixvalin;Pwd=ixvalin"
mkdir -p run/portal/desliga
service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS ebdb; CREATE USER IF NOT EXISTS ixvalin@localhost IDENTIFIED BY 'ixvalin'; GRANT ALL ON ebdb.* TO ixvalin@localhost"
mysql ebdb < src/schema.sql
mysql ebdb -e "INSERT IGNORE INTO real_status (idNobreak) VALUES (5)"
gcc -shared -fPIC -o run/ptyfix.so stubs/ups/ptyfix.c -ldl
dotnet build -nologo -v q stubs/Portal -o run/portal-bin
cp -u stubs/Portal/home.html run/portal/
pkill -f 'link=COM3|Portal.exe' || true
cd run && touch ups.log
[ -f status.txt ] || echo '(230.0 230.0 220.0 020 60.0 2.25 35.0 00001001' > status.txt
socat pty,raw,echo=0,link=COM3 EXEC:../stubs/ups/ups.sh > socat.log 2>&1 &
mono portal-bin/Portal.exe portal $PORTAL/ > portal.log 2>&1 &
until [ -e COM3 ] && (exec 3<>/dev/tcp/127.0.0.1/${PORTAL##*:}) 2>/dev/null; do sleep 0.2; done
if [ -z "$DISPLAY" ]; then
  Xvfb :99 -screen 0 1280x800x24 > /dev/null 2>&1 &
  export DISPLAY=:99
  until [ -e /tmp/.X11-unix/X99 ]; do sleep 0.2; done
fi
export MONO_IOMAP=all
if [ "$1" = test ]; then
  LD_PRELOAD=$PWD/ptyfix.so exec dotnet test ../tests
fi
dotnet build -nologo -v q ../src -o app
sed -i "s#https://ups-portal.example#$PORTAL#; s#Server=db.example;[^<]*#$DB#" app/IxvaLin_Desktop.exe.config
LD_PRELOAD=$PWD/ptyfix.so exec mono app/IxvaLin_Desktop.exe
