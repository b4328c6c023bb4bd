-- What the main program writes for a document, here for example/Beispiel.docx; DOKUMENT stands for its full path.
INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f1', 'projekt.name', 'Projektname');
INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f2', 'table(1).positionen[].posten#2', 'Positionen');
INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f3', 'positionen[].posten[].bezeichnung', 'Bezeichnung');
INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f4', 'positionen[].posten[].menge', 'Menge');
INSERT INTO worddir (ID, dateiname) VALUES ('beispiel', 'DOKUMENT');
INSERT INTO wordxmldata (ID, fieldsid, xmldata) VALUES ('beispiel', 'beispiel', '<?xml version="1.0" encoding="utf-16"?><document><projekt><name>Neubau Halle 3</name></projekt><positionen><posten><bezeichnung>Beton C25/30</bezeichnung><menge>12</menge></posten><posten><bezeichnung>Kies 0/32</bezeichnung><menge>3</menge></posten></positionen></document>');
