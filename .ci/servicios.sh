#!/usr/bin/env bash
# Starts what the tests need on loopback: MariaDB (port 13306) and PostgreSQL (port 15432),
# each with the database "prueba" for the user "prueba" (password "prueba"), in a folder of
# their own under ${PRUEBAS_DIR:-/tmp/importaxml-pruebas}. Safe to run twice.
set -eu
DIR=${PRUEBAS_DIR:-/tmp/importaxml-pruebas}
mkdir -p "$DIR"

if ! mariadb -h 127.0.0.1 -P 13306 -uprueba -pprueba -e 'select 1' prueba >/dev/null 2>&1; then
    rm -rf "$DIR/mariadb"; mkdir -p "$DIR/mariadb"
    mariadb-install-db --no-defaults --datadir="$DIR/mariadb/data" --user=root >/dev/null
    mariadbd --no-defaults --datadir="$DIR/mariadb/data" --user=root --bind-address=127.0.0.1 --port=13306 \
        --socket="$DIR/mariadb/sock" --pid-file="$DIR/mariadb/pid" >"$DIR/mariadb/log" 2>&1 &
    for _ in $(seq 60); do mariadb --no-defaults -S "$DIR/mariadb/sock" -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
    mariadb --no-defaults -S "$DIR/mariadb/sock" -uroot -e "CREATE DATABASE IF NOT EXISTS prueba;
        CREATE USER IF NOT EXISTS 'prueba'@'%' IDENTIFIED BY 'prueba'; GRANT ALL ON prueba.* TO 'prueba'@'%';
        CREATE USER IF NOT EXISTS 'prueba'@'localhost' IDENTIFIED BY 'prueba'; GRANT ALL ON prueba.* TO 'prueba'@'localhost';"
fi

if ! PGPASSWORD=prueba psql -h 127.0.0.1 -p 15432 -U prueba -d prueba -c 'select 1' >/dev/null 2>&1; then
    PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
    rm -rf "$DIR/postgres"; mkdir -p "$DIR/postgres"; chown postgres "$DIR/postgres"
    runuser -u postgres -- "$PGBIN/initdb" -D "$DIR/postgres/data" -U postgres -A trust >/dev/null
    runuser -u postgres -- "$PGBIN/pg_ctl" -D "$DIR/postgres/data" -l "$DIR/postgres/log" -w \
        -o "-c listen_addresses=127.0.0.1 -p 15432 -k $DIR/postgres" start >/dev/null
    psql -h 127.0.0.1 -p 15432 -U postgres -c "CREATE USER prueba PASSWORD 'prueba'" >/dev/null
    psql -h 127.0.0.1 -p 15432 -U postgres -c "CREATE DATABASE prueba OWNER prueba" >/dev/null
fi
echo "servicios: MariaDB en 127.0.0.1:13306, PostgreSQL en 127.0.0.1:15432 (base prueba, usuario prueba)"
