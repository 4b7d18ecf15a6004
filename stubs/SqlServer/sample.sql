-- Sample database of the SQL Server stand-in
CREATE TABLE Customer (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name char(20) NOT NULL,
    email varchar(100) NULL,
    notes varchar(5000) NULL,
    memo text NULL
);
CREATE INDEX IX_Customer_name ON Customer (name);
CREATE UNIQUE INDEX UX_Customer_email ON Customer (email);
INSERT INTO Customer (name, email, notes, memo) VALUES
    ('Alice', 'alice@example.com', 'First customer', 'Pays by card'),
    ('Bob', NULL, 'Asks for invoices', NULL),
    ('Carol', 'carol@example.com', NULL, 'Moved to Lyon');

CREATE TABLE Country (
    code char(3) NOT NULL,
    title varchar(50) NULL,
    CONSTRAINT PK_Country PRIMARY KEY (code)
);
INSERT INTO Country VALUES ('FRA', 'France'), ('JPN', 'Japan'), ('USA', 'United States');

CREATE TABLE Orders (
    id int NOT NULL PRIMARY KEY,
    customer_id int NOT NULL,
    note nvarchar(100) NULL
);
INSERT INTO Orders VALUES (1, 1, N'Rush'), (2, 3, NULL);
