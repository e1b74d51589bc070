-- Tables of the hockey league site, as its queries name them.

CREATE TABLE Leagues2 (
    LeagueId INT AUTO_INCREMENT PRIMARY KEY,
    ParentLeagueId INT NULL,
    Name VARCHAR(100) NOT NULL,
    Abbreviation VARCHAR(20) NULL,
    Logo VARCHAR(255) NULL,
    CurrentSeason INT NULL,
    Contact VARCHAR(255) NULL,
    Rules TEXT NULL,
    SponsorImage VARCHAR(255) NULL,
    SponsorLink VARCHAR(255) NULL,
    Active BOOLEAN NOT NULL DEFAULT TRUE
);

CREATE TABLE Seasons2 (
    SeasonId INT AUTO_INCREMENT PRIMARY KEY,
    LeagueId INT NOT NULL,
    SeasonStart INT NOT NULL DEFAULT 0,
    Year INT NOT NULL,
    YearRollover BOOLEAN NOT NULL DEFAULT FALSE,
    PeriodCount INT NOT NULL DEFAULT 3,
    PeriodLength TIME NOT NULL DEFAULT '00:15:00',
    RunningTime BOOLEAN NOT NULL DEFAULT FALSE,
    TimeElapsed BOOLEAN NOT NULL DEFAULT FALSE,
    OvertimeFormat VARCHAR(50) NULL,
    OlympicPointSystem BOOLEAN NOT NULL DEFAULT FALSE,
    Tiebreakers VARCHAR(50) NULL,
    MinorPenaltyLength TIME NOT NULL DEFAULT '00:02:00',
    MajorPenaltyLength TIME NOT NULL DEFAULT '00:05:00',
    RosterLimit INT NOT NULL DEFAULT 20,
    RosterLockDate DATE NULL
);

CREATE TABLE Teams2 (
    TeamId INT AUTO_INCREMENT PRIMARY KEY,
    LeagueId INT NOT NULL,
    Name VARCHAR(100) NOT NULL,
    Abbreviation VARCHAR(10) NULL
);

CREATE TABLE TeamToSeason (
    RelationId INT AUTO_INCREMENT PRIMARY KEY,
    TeamId INT NOT NULL,
    SeasonId INT NOT NULL,
    Active BOOLEAN NOT NULL DEFAULT TRUE
);

CREATE TABLE Rinks (
    RinkId INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(100) NOT NULL,
    Address VARCHAR(255) NULL,
    City VARCHAR(100) NULL,
    State VARCHAR(50) NULL,
    Postal VARCHAR(20) NULL
);

CREATE TABLE Surfaces (
    SurfaceId INT AUTO_INCREMENT PRIMARY KEY,
    RinkId INT NOT NULL,
    Name VARCHAR(100) NOT NULL
);

CREATE TABLE RinkToLeague (
    RinkId INT NOT NULL,
    LeagueId INT NOT NULL,
    PRIMARY KEY (RinkId, LeagueId)
);

CREATE TABLE Games2 (
    GameId INT AUTO_INCREMENT PRIMARY KEY,
    SeasonId INT NOT NULL,
    Date DATE NOT NULL,
    Time TIME NULL,
    RinkId INT NULL,
    SurfaceId INT NULL,
    GameType INT NOT NULL DEFAULT 0,
    AwayId INT NULL,
    HomeId INT NULL,
    Description VARCHAR(255) NULL,
    Notes VARCHAR(1000) NULL,
    Completed BOOLEAN NOT NULL DEFAULT FALSE,
    AwayForfeit BOOLEAN NOT NULL DEFAULT FALSE,
    HomeForfeit BOOLEAN NOT NULL DEFAULT FALSE
);

-- Scorer, PrimaryAssist, SecondaryAssist and Player hold a player id, or a jersey number (under 200).
CREATE TABLE Goals2 (
    GoalId INT AUTO_INCREMENT PRIMARY KEY,
    GameId INT NOT NULL,
    TeamId INT NOT NULL,
    Period INT NOT NULL,
    Time TIME NOT NULL,
    Scorer INT NOT NULL,
    PrimaryAssist INT NULL,
    SecondaryAssist INT NULL,
    SpecialType INT NULL
);

CREATE TABLE Penalties2 (
    PenaltyId INT AUTO_INCREMENT PRIMARY KEY,
    GameId INT NOT NULL,
    TeamId INT NOT NULL,
    Period INT NOT NULL,
    Time TIME NOT NULL,
    Player INT NOT NULL,
    Offense INT NOT NULL,
    PenaltyType INT NOT NULL
);

CREATE TABLE Shootouts (
    ShootoutId INT AUTO_INCREMENT PRIMARY KEY,
    GameId INT NOT NULL,
    TeamId INT NOT NULL,
    Scored BOOLEAN NOT NULL
);

CREATE TABLE GameRosters (
    RosterId INT AUTO_INCREMENT PRIMARY KEY,
    GameId INT NOT NULL,
    TeamId INT NOT NULL,
    PlayerId INT NOT NULL,
    Number INT NULL
);

-- Player ids start above 200: smaller numbers stand for jersey numbers.
CREATE TABLE Players2 (
    PlayerId INT AUTO_INCREMENT PRIMARY KEY,
    ProfileId INT NULL,
    FirstName VARCHAR(50) NOT NULL,
    LastName VARCHAR(50) NOT NULL,
    BirthDate DATE NULL,
    HomeCity VARCHAR(100) NULL,
    HomeRegion VARCHAR(100) NULL,
    Height INT NULL,
    Weight INT NULL,
    LeftHanded BOOLEAN NULL
) AUTO_INCREMENT = 201;

CREATE TABLE PlayerToTeam (
    InstanceId INT AUTO_INCREMENT PRIMARY KEY,
    PlayerId INT NOT NULL,
    TeamId INT NOT NULL,
    SeasonId INT NOT NULL,
    Number INT NULL,
    Position VARCHAR(20) NULL
);

CREATE TABLE Profiles (
    ProfileId INT AUTO_INCREMENT PRIMARY KEY,
    FirstName VARCHAR(50) NOT NULL,
    LastName VARCHAR(50) NOT NULL,
    Email VARCHAR(255) NOT NULL UNIQUE,
    Password VARBINARY(32) NOT NULL,
    Salt VARCHAR(16) NOT NULL,
    ResetNeeded BOOLEAN NOT NULL DEFAULT FALSE,
    DateCreated DATE NOT NULL
);

-- Type: 0 admin, 1 league, 2 organization, 3 team; ObjectId is the league or team.
CREATE TABLE Permissions (
    PermissionId INT AUTO_INCREMENT PRIMARY KEY,
    ProfileId INT NOT NULL,
    Type INT NOT NULL,
    ObjectId INT NOT NULL
);
