#!/usr/bin/env bash
# 构建全部，在 127.0.0.1 上启动日照计算服务器的替代品，再用 example/buildings.txt 启动宿主（example/acad.exe），宿主结束时停掉服务器。
# 没有显示器时对话框在 xvfb-run 里打开。
set -e
cd "$(dirname "$0")/.."
dotnet build asunshine.slnx -v q -nologo
PORT=${PORT:-8765}
mono stubs/SunshineServer/bin/Debug/net48/SunshineServer.exe "$PORT" src/city.txt &
SERVER=$!
trap 'kill $SERVER' EXIT
sleep 1
XVFB=""
[ -n "${DISPLAY:-}" ] || XVFB="xvfb-run -a"
ASUNSHINE_SITE_SUNSHINE="http://127.0.0.1:$PORT/sunshine/" $XVFB mono example/bin/Debug/net48/acad.exe \
    src/bin/Debug/net48/asunshine.dll example/buildings.txt
