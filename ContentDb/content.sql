-- content.sqlite3: the user database with its lookup data for a new install. DatabaseCheckService makes it the user
-- database and DBUpdateService adds the other tables. The values are the first commit's (018_Old/src/DbMigration.cs
-- _1, _3 and _4): the ticket categories of the driving-school product (ids TicketCategoryService.CATEGORY_AB and
-- CATEGORY_CD, stored as .NET writes a Guid) and the student categories on them (ids as enum TicketCategories).
CREATE TABLE TicketCategories (id UNIQUEIDENTIFIER PRIMARY KEY, name NVARCHAR(30) NOT NULL, description NVARCHAR(1024), ordinalNum INT);
CREATE TABLE StudentCategories (Id INT PRIMARY KEY, Ordinal INT NOT NULL, Name NVARCHAR(10) NOT NULL, TicketCategoryId UNIQUEIDENTIFIER NOT NULL);
INSERT INTO TicketCategories (id, name, ordinalNum, description) VALUES
    (X'3D675305BBDE1D4384E14935140781F3', 'AB', 1, 'Комплект «М» и «А1-В»'),
    (X'DAC416DDC8C4854A942AD89F6870C2CD', 'CD', 2, 'Комплект «С1-D», «Tm» и «Tb»');
INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId)
SELECT c.column1, c.column2, c.column3, t.id FROM (VALUES
    (0, 'M', 13, 'AB'), (1, 'A1', 1, 'AB'), (2, 'A', 0, 'AB'), (3, 'B1', 3, 'AB'), (4, 'B', 2, 'AB'), (5, 'BE', 8, 'AB'),
    (6, 'С1', 5, 'CD'), (7, 'С1Е', 10, 'CD'), (8, 'C', 4, 'CD'), (9, 'СЕ', 9, 'CD'), (10, 'D1', 7, 'CD'), (11, 'D1E', 12, 'CD'),
    (12, 'D', 6, 'CD'), (13, 'DE', 11, 'CD'), (14, 'Tm', 14, 'CD'), (15, 'Tb', 15, 'CD')) c
JOIN TicketCategories t ON t.name = c.column4;
