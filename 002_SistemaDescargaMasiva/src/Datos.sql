-- Esquema de Datos.mdb, la base en blanco que se copia a la carpeta de datos del usuario.
-- La compilación crea Datos.mdb junto a ImportaXML.exe con: sqlite3 Datos.mdb < Datos.sql
CREATE TABLE Datos (
    Id INTEGER PRIMARY KEY,
    Nombre VARCHAR(255),
    Correo VARCHAR(255)
);
INSERT INTO Datos (Id, Nombre, Correo) VALUES (1, '', '');

CREATE TABLE Perfiles (
    IdPerfil INTEGER PRIMARY KEY AUTOINCREMENT,
    Nombre VARCHAR(255),
    RFC VARCHAR(13),
    PFX VARCHAR(255),
    Password VARCHAR(255),
    Carpeta VARCHAR(255),
    EnUso BIT NOT NULL DEFAULT 0,
    Cadena MEMO
);

CREATE TABLE Descargas (
    IdDescarga INTEGER PRIMARY KEY AUTOINCREMENT,
    IdPerfil INTEGER,
    FechaSolicitud DATETIME,
    FechaInicio DATETIME,
    FechaFin DATETIME,
    RFCEmisor VARCHAR(13),
    RFCReceptor VARCHAR(13),
    Token MEMO,
    IdSolicitud VARCHAR(255),
    IdPaquete MEMO,
    IdEstatusDescarga INTEGER,
    EstadoSolicitud INTEGER,
    Mensaje MEMO
);

-- Bitácora de las respuestas del SAT a la consulta de estado de cada CFDI (frmVisorXML).
CREATE TABLE BitacoraSAT (
    UUID VARCHAR(36) PRIMARY KEY,
    Estado VARCHAR(50),
    Fecha DATETIME
);
