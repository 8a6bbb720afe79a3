-- The tables and columns the reports read. Codes are text, since the queries compare them with
-- quoted strings. Make the database БД/ГЛР.accdb with: sqlite3 БД/ГЛР.accdb < БД/schema.sql

CREATE TABLE Словарь_СубъектовРФ (
    КодСубъектаРФ TEXT PRIMARY KEY,
    НаименованиеСубъектаРФ TEXT
);

CREATE TABLE Словарь_Лесничеств (
    КодСубъектаРФ TEXT,
    КодЛесничества TEXT,
    НаименованиеЛесничества TEXT,
    PRIMARY KEY (КодСубъектаРФ, КодЛесничества)
);

CREATE TABLE Данные_9ГЛР (
    КодСубъектаРФ TEXT,
    КодЛесничества TEXT,
    КодВидПраваПользования TEXT,
    ДревесинаГа REAL,
    Древесина REAL,
    ДревОст REAL,
    Живица REAL,
    НедрРес REAL,
    ПищРес REAL,
    Охота REAL,
    СелХоз REAL,
    Наука REAL,
    Рекреац REAL,
    ЛеснПлант REAL,
    ПлодЯгод REAL,
    Геолог REAL,
    Водохран REAL,
    ЛинОбъект REAL,
    ДревИные REAL,
    Религия REAL,
    Саженцы REAL,
    ИныеВиды REAL
);

CREATE TABLE Данные_15ГЛР (
    КодСубъектаРФ TEXT,
    КодЛесничества TEXT,
    КодВидыМероприятий TEXT,
    ОбъёмУстан REAL,
    ОбъёмВыполнение REAL,
    ОбъёмВыполнениеЛица REAL
);

CREATE TABLE Сп_ВидыМероприятий_15 (
    КодВидыМероприятий TEXT PRIMARY KEY,
    Наименование TEXT,
    Выход INTEGER
);

CREATE TABLE ПериодОтчета (
    ДатаОтчета DATE
);
