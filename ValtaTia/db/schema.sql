-- Tables that the add-in reads. worddir and wordxmldata are written by the main program for each document.
CREATE TABLE worddir (ID NVARCHAR(50) PRIMARY KEY, dateiname NVARCHAR(255));
CREATE TABLE wordxmldata (ID NVARCHAR(50) PRIMARY KEY, fieldsid NVARCHAR(50), xmldata NTEXT);
CREATE TABLE textbausteine (ID NVARCHAR(50) PRIMARY KEY, modename NVARCHAR(50), gruppe NVARCHAR(50), kurz NVARCHAR(255), beschreibung NVARCHAR(255), dateiname NVARCHAR(255), destapp NVARCHAR(20));
CREATE TABLE wordfields (ID NVARCHAR(50) PRIMARY KEY, feldname NVARCHAR(255), beschreibung NVARCHAR(255));
CREATE TABLE WordCCTagTranslate (Tag NVARCHAR(255) PRIMARY KEY, Kuerzel NVARCHAR(3));
-- new tag codes are numbered after the highest one, so the table starts with one
INSERT INTO WordCCTagTranslate (Tag, Kuerzel) VALUES ('document', '100');
