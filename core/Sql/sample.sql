-- Sample data: the site served at localhost:8080, its access tokens, countries and vendors.
INSERT INTO sites (id, name, api_alias) VALUES (1, 'Melra Home', 'localhost:8080'), (2, 'Melra Garden', 'garden.example.com');
SELECT setval('sites_id_seq', 2);

-- Access type 37 is the internal API's.
INSERT INTO site_access (token, access_type, enabled) VALUES ('sample-token', 37, true), ('disabled-token', 37, false);

INSERT INTO countries (iso_code, flag1, flag2, flag3, flag4) VALUES ('US', true, false, true, false), ('GB', true, true, false, false);

INSERT INTO vendors (id, site_id, name, internal_name) VALUES (1, 1, 'Northwind', 'NW-01'), (2, 1, 'Contoso', 'CT-02'), (3, 2, 'Fabrikam', 'FB-03');
SELECT setval('vendors_id_seq', 3);

-- Northwind has a rule file; Contoso has none.
INSERT INTO vendor_parameters (vendor_id, parameter_type, parameter_value) VALUES (1, 1, 'column sku -> code');
