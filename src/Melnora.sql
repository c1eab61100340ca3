CREATE TABLE tbllogs (
    Localdate nvarchar(50),
    date nvarchar(50),
    time nvarchar(50),
    code nvarchar(50),
    temp nvarchar(50),
    damp nvarchar(50)
);
