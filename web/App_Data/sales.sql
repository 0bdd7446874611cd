-- Sample data of the SQL project Sales (SQLProjectProviders.xml); start.sh makes sales.db from it.
CREATE TABLE Orders (Region TEXT, Amount INTEGER);
INSERT INTO Orders VALUES ('North', 120), ('North', 80), ('South', 50), ('East', 75), ('West', 30);
