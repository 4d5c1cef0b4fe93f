create table if not exists STUDENT (SID varchar(50) primary key, PWD varchar(50), VIP varchar(10), LastDate datetime);
