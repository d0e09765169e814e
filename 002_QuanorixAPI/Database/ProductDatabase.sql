-- Product database schema and seed rows (SQLite).
-- Targets holds one TEXT column per standard LUT name (StdLutDefinitions.Names); an empty or NULL
-- column means the target has no such table. TargetTypeID: 1 Scale, 2 Codewheel, 3 Gear.
-- PeriodValue: period length in um (Scale), periods per revolution (Codewheel), teeth (Gear).
CREATE TABLE Targets (
    TargetName TEXT PRIMARY KEY,
    TargetTypeID INTEGER NOT NULL,
    PeriodValue REAL NOT NULL,
    Description TEXT,
    Image BLOB,
    ACCORDING_SCALE_AG300 TEXT,
    ACCORDING_SCALE_AG100 TEXT,
    ACCORDING_SCALE_AG500 TEXT,
    ACCORDING_SCALE_ROT180_AG300 TEXT,
    ACCORDING_SCALE_ROT180_AG100 TEXT,
    ACCORDING_SCALE_ROT180_AG500 TEXT
);

-- Air-gap model per target type (0 other, 1 Scale, 2 Codewheel) and period:
-- gap = mult_ratio * ln(ratio) + sum_ratio.
CREATE TABLE TargetAirGap (
    TargetTypeID INTEGER NOT NULL,
    PeriodValue REAL NOT NULL,
    mult_ratio REAL,
    sum_ratio REAL,
    sum_0770 REAL,
    PRIMARY KEY (TargetTypeID, PeriodValue)
);

INSERT INTO Targets (TargetName, TargetTypeID, PeriodValue, Description) VALUES
    ('Scale20um', 1, 20.0, 'Linear scale, 20 um period'),
    ('Wheel500', 2, 500.0, 'Codewheel, 500 periods per revolution'),
    ('Gear64', 3, 64.0, 'Gear, 64 teeth');

INSERT INTO TargetAirGap (TargetTypeID, PeriodValue, mult_ratio, sum_ratio, sum_0770) VALUES
    (1, 20.0, -112.5, 305.0, 3.2),
    (2, 500.0, -98.4, 287.5, 2.9),
    (0, 64.0, -130.0, 340.0, 3.6);
