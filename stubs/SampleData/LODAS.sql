-- LODAS.sql - sample LODAS database (LODASDB.mdf), written for this project.
-- Batches are separated by lines that contain only GO.
-- Read by LodasDataProvider (CheckIfOBExistsInLodas, CheckIfAnlageDatumIsValid):
--   SELECT bnr, mnr, datum_erste_abr#mpd FROM TORDEREL.u_lod_mv_mandant_verwaltung WHERE bnr = @Berater AND mnr = @Mandant
-- Advisor 1234567 has clients 10001 and 10002 in LODAS; 10003 is missing on purpose (client not
-- created in LODAS). First accounting month in LODAS: the month after the last wage-account month
-- of the client's LuG backup (10001: backup of 2024-11-28, wage accounts up to 10/2024;
-- 10002: backup of 2025-01-15, wage accounts up to 12/2024). A take-over is valid when this date
-- is at most one day after the period end (DateTo) chosen in the client grid.
CREATE SCHEMA TORDEREL
GO
CREATE TABLE TORDEREL.u_lod_mv_mandant_verwaltung (
    bnr int NOT NULL,
    mnr int NOT NULL,
    [datum_erste_abr#mpd] datetime
)
GO
INSERT INTO TORDEREL.u_lod_mv_mandant_verwaltung (bnr, mnr, [datum_erste_abr#mpd]) VALUES
    (1234567, 10001, '2024-11-01T00:00:00'),
    (1234567, 10002, '2025-01-01T00:00:00')
GO
