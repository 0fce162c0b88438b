-- Stand-in for the EDEL32 database: the tables and columns that EdTax reads and writes, with sample rows.
DROP TABLE IF EXISTS ACCOUNTCONTENT, ARTIKEL, SPARTE, TAX_SYSTEMS, ARTIKELGROUP;

CREATE TABLE ARTIKELGROUP (ID integer PRIMARY KEY, NAME varchar(100));
CREATE TABLE TAX_SYSTEMS (ID integer PRIMARY KEY, TAXNUMBER integer, NAME varchar(100));
CREATE TABLE SPARTE (ID integer PRIMARY KEY, ACCOUNTTYPEID integer);
CREATE TABLE ARTIKEL (ID integer PRIMARY KEY, NAME varchar(100), GROUPID integer, SPARTEID integer, STATEID integer,
    VATCODE varchar(10), NDS double precision, TAXSYSTEMNUM integer);
CREATE TABLE ACCOUNTCONTENT (ID integer PRIMARY KEY, OPERATIONID integer, INVOICENUMBER integer, DATEOFUSING date,
    VATCODE varchar(10), NDS double precision);

INSERT INTO ARTIKELGROUP VALUES (0, 'Служебные'), (1, 'Продукты'), (2, 'Напитки'), (3, 'Бытовая химия');
INSERT INTO TAX_SYSTEMS VALUES (1, 1, 'ОСН'), (2, 2, 'УСН');
INSERT INTO SPARTE VALUES (1, 1), (2, 99);
INSERT INTO ARTIKEL VALUES
    (101, 'НДС 22%', 0, 2, 1, 'A', 22, 99),
    (102, 'НДС 10%', 0, 2, 1, 'B', 10, 99),
    (103, 'НДС 20%', 0, 2, 2, 'C', 20, 99),
    (1, 'Хлеб', 1, 1, 1, 'C', 20, 99),
    (2, 'Молоко', 1, 1, 1, 'C', 20, 99),
    (3, 'Сок', 2, 1, 1, 'C', 20, 99),
    (4, 'Мыло', 3, 1, 1, 'C', 20, 99);
INSERT INTO ACCOUNTCONTENT VALUES
    (1, 1, 0, '2025-03-01', 'C', 20),
    (2, 2, 0, '2025-01-01', 'C', 20),
    (3, 1, 0, '2024-12-31', 'C', 20),
    (4, 1, 17, '2025-03-01', 'C', 20),
    (5, 3, 0, '2025-03-01', 'C', 20),
    (6, 4, 0, '2025-03-01', 'C', 20);
