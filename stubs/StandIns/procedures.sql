-- Data of the SQL Server stand-in: each view answers the stored procedure of the same name.
CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE Orders (Id INTEGER PRIMARY KEY, CustomerId INTEGER NOT NULL REFERENCES Customers (Id), Amount REAL NOT NULL, IsOpen INTEGER NOT NULL);

INSERT INTO Customers (Id, Name) VALUES (1, 'Northwind Traders'), (2, 'Contoso Ltd');
INSERT INTO Orders (CustomerId, Amount, IsOpen) VALUES (1, 120.50, 1), (1, 80.25, 1), (2, 310.00, 1), (2, 45.10, 0);

CREATE VIEW OpenOrderCount AS SELECT count(*) AS OpenOrders FROM Orders WHERE IsOpen = 1;
CREATE VIEW OpenOrderTotal AS SELECT sum(Amount) AS OpenAmount FROM Orders WHERE IsOpen = 1;
CREATE VIEW LargestCustomer AS
    SELECT c.Name, sum(o.Amount) AS Total FROM Customers c JOIN Orders o ON o.CustomerId = c.Id
    GROUP BY c.Id ORDER BY Total DESC LIMIT 1;
