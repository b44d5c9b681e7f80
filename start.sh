#!/usr/bin/env bash
# Starts the site (built beforehand): the mail stand-in on 127.0.0.1:2525, fastcgi-mono-server4 on
# 127.0.0.1:9000 and nginx on 127.0.0.1:8080 (SITE_PORT and FCGI_PORT change the last two). `./start.sh stop` stops what it started.
# Pids, logs, nginx's config and mail.log (every message the site sends) go to $RUN_DIR (default /tmp/sgp-run).
set -u
ROOT=$(cd "$(dirname "$0")" && pwd)
WEB="$ROOT/src/WebPublico.WebUI"
RUN=${RUN_DIR:-/tmp/sgp-run}
PORT=${SITE_PORT:-8080}; FCGI=${FCGI_PORT:-9000}
URL=http://127.0.0.1:$PORT/

stop() {
  for s in nginx fastcgi mail; do
    if [ -f "$RUN/$s.pid" ]; then kill "$(cat "$RUN/$s.pid")" 2>/dev/null; rm -f "$RUN/$s.pid"; fi
  done
  return 0
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop; sleep 1
mkdir -p "$RUN/tmp" && chmod 777 "$RUN/tmp"

python3 -u -W ignore -m smtpd -n -c DebuggingServer 127.0.0.1:2525 >"$RUN/mail.log" 2>&1 &
echo $! >"$RUN/mail.pid"
fastcgi-mono-server4 /applications=/:"$WEB"/ /socket=tcp:127.0.0.1:$FCGI >"$RUN/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
cat >"$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$PORT;
    root $WEB;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300s;
    }
  }
}
CONF
nginx -p "$RUN" -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf" >/dev/null 2>&1 &
echo $! >"$RUN/nginx.pid"

# The first request starts the application and compiles the views.
for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -m 60 -w '%{http_code}' "$URL")
  if [ "$code" = 200 ]; then echo "Site running at $URL (mail log: $RUN/mail.log)"; exit 0; fi
  sleep 2
done
echo "The site did not answer at $URL (last status $code); see $RUN/fastcgi.log and $RUN/nginx-error.log" >&2
curl -s -m 60 "$URL" | sed -e 's/<[^>]*>//g' | grep -v '^\s*$' | head -40 >&2
exit 1
