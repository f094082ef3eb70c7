-- Seed of the SQL Server stand-in (tds_server.py): a login, and databases owned by it.
CREATE LOGIN [recovery] WITH PASSWORD = N'Rec0very!'
GO
CREATE DATABASE [Shop]
GO
ALTER AUTHORIZATION ON DATABASE::[Shop] TO [recovery]
GO
USE [Shop]
GO
CREATE SCHEMA [sales]
GO
CREATE TYPE [dbo].[Phone] FROM varchar(20) NULL
GO
CREATE TABLE [dbo].[Customers] (
  [Id] [int] IDENTITY(1,1) NOT NULL,
  [Name] [nvarchar](50) NOT NULL,
  [Phone] [dbo].[Phone] NULL,
  [Code] [varchar](10) NULL,
  [Balance] [decimal](10, 2) NULL CONSTRAINT [DF_Customers_Balance] DEFAULT ((0)),
  [Created] [datetime] NULL,
  [Total] AS ([Balance] * 2),
  CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([Id] ASC),
  CONSTRAINT [CK_Customers_Balance] CHECK ([Balance] >= 0)
)
GO
CREATE UNIQUE INDEX [IX_Customers_Name] ON [dbo].[Customers] ([Name])
GO
INSERT [dbo].[Customers] ([Name], [Phone], [Balance], [Created]) VALUES (N'Ann', '555-0101', 10.5, '2020-04-03 10:00:00'), (N'Bob', NULL, 0, NULL)
GO
CREATE TABLE [sales].[Orders] ([Id] int NOT NULL PRIMARY KEY, [CustomerId] int NULL, [Item] nvarchar(40) NULL, [Paid] bit NULL,
  CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id]))
GO
INSERT [sales].[Orders] ([Id], [CustomerId], [Item], [Paid]) VALUES (1,1,N'item 1',1), (2,1,N'item 2',0), (3,1,N'item 3',1), (4,1,N'item 4',0), (5,1,N'item 5',1), (6,1,N'item 6',0), (7,1,N'item 7',1), (8,1,N'item 8',0), (9,1,N'item 9',1), (10,1,N'item 10',0), (11,1,N'item 11',1), (12,1,N'item 12',0), (13,1,N'item 13',1), (14,1,N'item 14',0), (15,1,N'item 15',1), (16,1,N'item 16',0), (17,1,N'item 17',1), (18,1,N'item 18',0), (19,1,N'item 19',1), (20,1,N'item 20',0), (21,1,N'item 21',1), (22,1,N'item 22',0), (23,1,N'item 23',1), (24,1,N'item 24',0), (25,1,N'item 25',1), (26,1,N'item 26',0), (27,1,N'item 27',1), (28,1,N'item 28',0), (29,1,N'item 29',1), (30,1,N'item 30',0), (31,1,N'item 31',1), (32,1,N'item 32',0), (33,1,N'item 33',1), (34,1,N'item 34',0), (35,1,N'item 35',1), (36,1,N'item 36',0), (37,1,N'item 37',1), (38,1,N'item 38',0), (39,1,N'item 39',1), (40,1,N'item 40',0), (41,1,N'item 41',1), (42,1,N'item 42',0), (43,1,N'item 43',1), (44,1,N'item 44',0), (45,1,N'item 45',1), (46,1,N'item 46',0), (47,1,N'item 47',1), (48,1,N'item 48',0), (49,1,N'item 49',1), (50,1,N'item 50',0), (51,1,N'item 51',1), (52,1,N'item 52',0), (53,1,N'item 53',1), (54,1,N'item 54',0), (55,1,N'item 55',1), (56,1,N'item 56',0), (57,1,N'item 57',1), (58,1,N'item 58',0), (59,1,N'item 59',1), (60,1,N'item 60',0), (61,1,N'item 61',1), (62,1,N'item 62',0), (63,1,N'item 63',1), (64,1,N'item 64',0), (65,1,N'item 65',1), (66,1,N'item 66',0), (67,1,N'item 67',1), (68,1,N'item 68',0), (69,1,N'item 69',1), (70,1,N'item 70',0), (71,1,N'item 71',1), (72,1,N'item 72',0), (73,1,N'item 73',1), (74,1,N'item 74',0), (75,1,N'item 75',1), (76,1,N'item 76',0), (77,1,N'item 77',1), (78,1,N'item 78',0), (79,1,N'item 79',1), (80,1,N'item 80',0), (81,1,N'item 81',1), (82,1,N'item 82',0), (83,1,N'item 83',1), (84,1,N'item 84',0), (85,1,N'item 85',1), (86,1,N'item 86',0), (87,1,N'item 87',1), (88,1,N'item 88',0), (89,1,N'item 89',1), (90,1,N'item 90',0), (91,1,N'item 91',1), (92,1,N'item 92',0), (93,1,N'item 93',1), (94,1,N'item 94',0), (95,1,N'item 95',1), (96,1,N'item 96',0), (97,1,N'item 97',1), (98,1,N'item 98',0), (99,1,N'item 99',1), (100,1,N'item 100',0), (101,1,N'item 101',1), (102,1,N'item 102',0), (103,1,N'item 103',1), (104,1,N'item 104',0), (105,1,N'item 105',1), (106,1,N'item 106',0), (107,1,N'item 107',1), (108,1,N'item 108',0), (109,1,N'item 109',1), (110,1,N'item 110',0), (111,1,N'item 111',1), (112,1,N'item 112',0), (113,1,N'item 113',1), (114,1,N'item 114',0), (115,1,N'item 115',1), (116,1,N'item 116',0), (117,1,N'item 117',1), (118,1,N'item 118',0), (119,1,N'item 119',1), (120,1,N'item 120',0), (121,1,N'item 121',1), (122,1,N'item 122',0), (123,1,N'item 123',1), (124,1,N'item 124',0), (125,1,N'item 125',1), (126,1,N'item 126',0), (127,1,N'item 127',1), (128,1,N'item 128',0), (129,1,N'item 129',1), (130,1,N'item 130',0), (131,1,N'item 131',1), (132,1,N'item 132',0), (133,1,N'item 133',1), (134,1,N'item 134',0), (135,1,N'item 135',1), (136,1,N'item 136',0), (137,1,N'item 137',1), (138,1,N'item 138',0), (139,1,N'item 139',1), (140,1,N'item 140',0), (141,1,N'item 141',1), (142,1,N'item 142',0), (143,1,N'item 143',1), (144,1,N'item 144',0), (145,1,N'item 145',1), (146,1,N'item 146',0), (147,1,N'item 147',1), (148,1,N'item 148',0), (149,1,N'item 149',1), (150,1,N'item 150',0)
GO
CREATE VIEW [dbo].[RichCustomers] AS SELECT [Id], [Name] FROM [dbo].[Customers] WHERE [Balance] > 5
GO
CREATE PROCEDURE [dbo].[GetCustomer] @id int AS
  SELECT * FROM [dbo].[Customers] WHERE [Id] = @id
GO
CREATE FUNCTION [dbo].[Twice] (@x int) RETURNS int AS BEGIN RETURN @x * 2 END
GO
CREATE RULE [dbo].[Positive] AS @value > 0
GO
CREATE DATABASE [Archive]
GO
ALTER AUTHORIZATION ON DATABASE::[Archive] TO [recovery]
GO
USE [Archive]
GO
CREATE TABLE [dbo].[Imports] ([Id] int NOT NULL CONSTRAINT [PK_Imports] PRIMARY KEY, [Name] nvarchar(20) NOT NULL,
  [Amount] decimal(10, 2) NULL, [Seen] datetime NULL, [Flag] bit NULL)
GO
