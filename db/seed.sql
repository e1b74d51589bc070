-- The smallest data to try every page: one league and season, four teams, a rink, players, games, an admin.

INSERT INTO Leagues2 (LeagueId, Name, Abbreviation, CurrentSeason, Active) VALUES (1, 'Metro Hockey League', 'MHL', 1, TRUE);

INSERT INTO Seasons2 (SeasonId, LeagueId, SeasonStart, Year, YearRollover, PeriodCount, PeriodLength, MinorPenaltyLength, MajorPenaltyLength, RosterLimit, RosterLockDate)
VALUES (1, 1, 1, 2026, TRUE, 3, '00:15:00', '00:02:00', '00:05:00', 20, '2027-01-31');

INSERT INTO Teams2 (TeamId, LeagueId, Name, Abbreviation) VALUES
    (1, 1, 'Harbor Hawks', 'HAW'), (2, 1, 'Ridge Rangers', 'RID'), (3, 1, 'Valley Vipers', 'VAL'), (4, 1, 'Summit Stars', 'SUM');
INSERT INTO TeamToSeason (TeamId, SeasonId, Active) VALUES (1, 1, TRUE), (2, 1, TRUE), (3, 1, TRUE), (4, 1, TRUE);

INSERT INTO Rinks (RinkId, Name, Address, City, State, Postal) VALUES (1, 'City Ice Arena', '1 Rink Road', 'Springfield', 'IL', '62701');
INSERT INTO Surfaces (SurfaceId, RinkId, Name) VALUES (1, 1, 'North Rink');
INSERT INTO RinkToLeague (RinkId, LeagueId) VALUES (1, 1);

INSERT INTO Players2 (PlayerId, FirstName, LastName) VALUES
    (201, 'Adam', 'Archer'), (202, 'Ben', 'Brooks'), (203, 'Carl', 'Cole'),
    (204, 'Dan', 'Dunn'), (205, 'Eli', 'Ellis'), (206, 'Finn', 'Foster'),
    (207, 'Gus', 'Grant'), (208, 'Hal', 'Hayes'), (209, 'Ian', 'Irwin'),
    (210, 'Jack', 'Jones'), (211, 'Kyle', 'Knox'), (212, 'Liam', 'Lane');
INSERT INTO PlayerToTeam (PlayerId, TeamId, SeasonId, Number, Position) VALUES
    (201, 1, 1, 9, 'F'), (202, 1, 1, 4, 'D'), (203, 1, 1, 30, 'G'),
    (204, 2, 1, 11, 'F'), (205, 2, 1, 5, 'D'), (206, 2, 1, 31, 'G'),
    (207, 3, 1, 17, 'F'), (208, 3, 1, 6, 'D'), (209, 3, 1, 35, 'G'),
    (210, 4, 1, 19, 'F'), (211, 4, 1, 2, 'D'), (212, 4, 1, 1, 'G');

INSERT INTO Games2 (GameId, SeasonId, Date, Time, RinkId, SurfaceId, GameType, AwayId, HomeId, Completed) VALUES
    (1, 1, CURDATE() - INTERVAL 14 DAY, '19:00:00', 1, 1, 0, 1, 2, TRUE),
    (2, 1, CURDATE() - INTERVAL 14 DAY, '20:30:00', 1, 1, 0, 3, 4, TRUE),
    (3, 1, CURDATE(), '19:00:00', 1, 1, 0, 1, 3, FALSE),
    (4, 1, CURDATE() + INTERVAL 7 DAY, NULL, 1, 1, 0, 2, 4, FALSE);

INSERT INTO Goals2 (GameId, TeamId, Period, Time, Scorer, PrimaryAssist, SecondaryAssist) VALUES
    (1, 1, 1, '00:05:30', 201, 202, NULL),
    (1, 2, 2, '00:10:00', 204, 205, NULL),
    (1, 2, 3, '00:12:45', 204, NULL, NULL),
    (2, 3, 1, '00:03:10', 207, 208, NULL),
    (2, 3, 2, '00:08:00', 208, 207, NULL),
    (2, 4, 3, '00:01:20', 210, 211, NULL);
INSERT INTO Penalties2 (GameId, TeamId, Period, Time, Player, Offense, PenaltyType) VALUES (1, 1, 2, '00:07:00', 202, 20, 0);
INSERT INTO GameRosters (GameId, TeamId, PlayerId, Number) VALUES
    (1, 1, 201, 9), (1, 1, 202, 4), (1, 1, 203, 30), (1, 2, 204, 11), (1, 2, 205, 5), (1, 2, 206, 31);

-- admin@example.com, password hockey2026, stored as Profile.Repo stores it: SHA-256 of password + salt
INSERT INTO Profiles (ProfileId, FirstName, LastName, Email, Password, Salt, ResetNeeded, DateCreated)
VALUES (1, 'League', 'Admin', 'admin@example.com', UNHEX(SHA2(CONCAT('hockey2026', 's33dsalt'), 256)), 's33dsalt', FALSE, CURDATE());
INSERT INTO Permissions (ProfileId, Type, ObjectId) VALUES (1, 0, 0);
