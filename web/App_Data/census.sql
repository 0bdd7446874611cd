-- Sample rows of the MqCenCore stand-in, after stubs/schema.sql; start.sh makes census.db from both.
INSERT INTO Projects VALUES (1, 'Census', 8), (2, 'Sales', 0);
CREATE TABLE Orders (Region TEXT, Amount INTEGER);
INSERT INTO Orders VALUES ('North', 120), ('North', 80), ('North', 10), ('South', 50), ('South', 5), ('East', 75), ('West', 30);
INSERT INTO Queries VALUES (1, 2, 'SELECT Region, Amount FROM Orders'), (2, 2, 'SELECT * FROM Orders WHERE Amount >= 50');
INSERT INTO Fields VALUES (1, 'Region');
INSERT INTO Views VALUES (1, 2, 'Sales.aspx'), (2, 1, 'Census.aspx');
INSERT INTO Widgets VALUES
    (1, 'Welcome', 100, '~/Widget.ascx', 'info.png', 'About the dashboard', 0, 0, 'Census', 0, NULL, 0, 0),
    (2, 'Orders by region', 300, '~/Widget.ascx', 'pie.png', 'Count by region', 1, 1, 'Sales', 1, NULL, 1, 1),
    (3, 'Large orders', 150, '~/Widget.ascx', 'gauge.png', 'Share of orders of 50 or more', 1, 0, 'Sales', 2, 1, 0, 1),
    (4, 'Census summary', 150, '~/Widget.ascx', 'count.png', 'A widget of view 2', 1, 0, 'Census', 1, NULL, 0, 2);
INSERT INTO Users VALUES (1, 'demo');
