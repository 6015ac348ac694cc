-- The game's database: schema and seed data. The build makes Assets/StreamingAssets/GalviTraDB.db
-- from this file with sqlite3. Declared types follow how the scripts read each column
-- (Mono.Data.Sqlite's GetString wants TEXT, GetInt32 wants INTEGER).

CREATE TABLE Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    Email TEXT,
    Password TEXT,
    IsAdmin INTEGER DEFAULT 0
);

CREATE TABLE Games (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdUser INTEGER,
    Name TEXT,
    TextES TEXT,
    TextEN TEXT,
    TextEndEs TEXT,
    TextEndEn TEXT,
    Imagen TEXT DEFAULT '',
    ImagenEnd TEXT DEFAULT ''
);

CREATE TABLE Levels (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdUser INTEGER,
    Name TEXT,
    TextES TEXT,
    TextEN TEXT,
    TextEndEs TEXT,
    TextEndEn TEXT,
    Imagen TEXT DEFAULT '',
    ImagenEnd TEXT DEFAULT ''
);

CREATE TABLE GamesLevels (
    IdGame INTEGER,
    IdLevel INTEGER,
    LevelOrder INTEGER
);

-- The score columns hold signed text such as '+5', '-10' or '0'.
CREATE TABLE EventCards (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdUser INTEGER,
    Name TEXT,
    CharacterName TEXT,
    SpriteID INTEGER,
    DialogueES TEXT,
    DialogueEN TEXT,
    AnswerRES TEXT,
    AnswerREN TEXT,
    AnswerLES TEXT,
    AnswerLEN TEXT,
    AlignScoreL TEXT,
    AlignScoreR TEXT,
    EmpowerScoreL TEXT,
    EmpowerScoreR TEXT,
    EnergizeScoreL TEXT,
    EnergizeScoreR TEXT,
    DevelopScoreL TEXT,
    DevelopScoreR TEXT,
    GrowthScoreL TEXT,
    GrowthScoreR TEXT
);

CREATE TABLE LevelEventCards (
    IdLevel INTEGER,
    IdCard INTEGER,
    CardOrder INTEGER
);

CREATE TABLE Sprites (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Path TEXT
);

-- Pillar names are localization keys.
CREATE TABLE Pillars (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT
);

CREATE TABLE Plays (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdUser INTEGER,
    IdGame INTEGER,
    Name TEXT,
    CreatedAt TEXT DEFAULT (strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime')),
    GameTime TEXT,
    IdCurrentLevel INTEGER
);

-- A new row starts at card 0, each score at 50 and no time played.
CREATE TABLE PlaysLevels (
    IdPlay INTEGER,
    IdLevel INTEGER,
    IdCurrentCard INTEGER DEFAULT 0,
    ScoreAlign INTEGER DEFAULT 50,
    ScoreEmpower INTEGER DEFAULT 50,
    ScoreEnergize INTEGER DEFAULT 50,
    ScoreKnowledge INTEGER DEFAULT 50,
    ScoreGrowing INTEGER DEFAULT 50,
    GameTime TEXT DEFAULT '00:00:00'
);

CREATE TABLE Ranking (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdUser INTEGER,
    NamePlay TEXT,
    Score INTEGER,
    GameTime TEXT,
    CreatedAt TEXT
);

CREATE TABLE RandomCards (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    TextES TEXT,
    TextEN TEXT,
    OptionOKES TEXT,
    OptionOKEN TEXT,
    OptionKOES TEXT,
    OptionKOEN TEXT,
    PillarId INTEGER,
    ValueDice INTEGER
);

-- The administrator: admin@example.com, password admin1234 (stored as its SHA-256 hex).
INSERT INTO Users (Id, Name, Email, Password, IsAdmin) VALUES
    (1, 'Admin', 'admin@example.com', 'ac9689e2272427085e35b9d3e3e8bed88cb3434828b43b86fc0596cad4c6e270', 1);

INSERT INTO Sprites (Id, Path) VALUES
    (1, 'Characters/Character1'),
    (2, 'Characters/Character2'),
    (3, 'Characters/Character3'),
    (4, 'Characters/Character4');

INSERT INTO Pillars (Id, Name) VALUES
    (1, 'management-align'),
    (2, 'management-empower'),
    (3, 'management-energize'),
    (4, 'management-develop'),
    (5, 'management-growth');

INSERT INTO Levels (Id, IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn, Imagen, ImagenEnd) VALUES
    (1, 1, 'Tutorial',
     'Aprende a decidir: arrastra cada carta a un lado.', 'Learn to decide: drag each card to one side.',
     'Ya sabes jugar.', 'Now you know how to play.', '', ''),
    (2, 1, 'El primer día',
     'Llegas a tu nuevo equipo. Todos esperan tus primeras decisiones.', 'You join your new team. Everyone is waiting for your first decisions.',
     'El equipo ya te conoce y confía un poco más en ti.', 'The team knows you now and trusts you a little more.',
     'Stories/Story', 'Stories/StoryEnd'),
    (3, 1, 'La entrega',
     'Se acerca la gran entrega del año y la presión crece.', 'The big delivery of the year is near and the pressure grows.',
     'La entrega salió adelante gracias al equipo.', 'The delivery went out thanks to the team.',
     'Stories/Story', 'Stories/StoryEnd');

INSERT INTO Games (Id, IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn, Imagen, ImagenEnd) VALUES
    (1, 1, 'La nueva oficina',
     'Te nombran responsable de un equipo en una oficina nueva. Tus decisiones marcarán su rumbo.',
     'You are put in charge of a team in a new office. Your decisions will set its course.',
     'Tu primer año como responsable termina. El equipo recordará cómo lo dirigiste.',
     'Your first year in charge is over. The team will remember how you led it.',
     'Stories/Story', 'Stories/StoryEnd');

INSERT INTO GamesLevels (IdGame, IdLevel, LevelOrder) VALUES
    (1, 2, 1),
    (1, 3, 2);

INSERT INTO EventCards (Id, IdUser, Name, CharacterName, SpriteID, DialogueES, DialogueEN, AnswerRES, AnswerREN, AnswerLES, AnswerLEN,
    AlignScoreL, AlignScoreR, EmpowerScoreL, EmpowerScoreR, EnergizeScoreL, EnergizeScoreR, DevelopScoreL, DevelopScoreR, GrowthScoreL, GrowthScoreR) VALUES
    (1, 1, 'Tutorial 1', 'Ana', 1,
     'Arrastra esta carta a la derecha para aceptar.', 'Drag this card to the right to accept.',
     'Acepto', 'I accept', 'No', 'No',
     '0', '+5', '0', '0', '0', '0', '0', '0', '0', '0'),
    (2, 1, 'Tutorial 2', 'Luis', 2,
     'Ahora arrástrala a la izquierda para rechazar.', 'Now drag it to the left to refuse.',
     'Sí', 'Yes', 'Rechazo', 'I refuse',
     '0', '0', '+5', '-5', '0', '0', '0', '0', '0', '0'),
    (3, 1, 'Tutorial 3', 'Marta', 3,
     'Cada decisión mueve los pilares. Mira las barras.', 'Every decision moves the pillars. Watch the bars.',
     'Entendido', 'Understood', 'Otra vez', 'Again',
     '-5', '0', '0', '0', '0', '+10', '0', '0', '0', '0'),
    (4, 1, 'Reunión de bienvenida', 'Ana', 1,
     '¿Organizamos una reunión para presentarte al equipo?', 'Shall we hold a meeting to introduce you to the team?',
     'Claro, hoy mismo', 'Sure, today', 'Mejor la semana que viene', 'Better next week',
     '-5', '+10', '0', '+5', '-5', '0', '0', '0', '0', '0'),
    (5, 1, 'Horario flexible', 'Luis', 2,
     'El equipo pide horario flexible.', 'The team asks for flexible hours.',
     'Adelante', 'Go ahead', 'No es el momento', 'Not now',
     '+5', '0', '-10', '+10', '0', '+5', '0', '0', '0', '0'),
    (6, 1, 'Curso de formación', 'Marta', 3,
     'Hay un curso que nos ayudaría a mejorar.', 'There is a course that would help us improve.',
     'Apuntaos', 'Sign up', 'Sin presupuesto', 'No budget',
     '0', '0', '0', '0', '0', '0', '-5', '+10', '0', '+5'),
    (7, 1, 'Horas extra', 'Jorge', 4,
     'Para llegar a la entrega habría que hacer horas extra.', 'To make the delivery we would have to work overtime.',
     'Las haremos', 'We will', 'Pediré más plazo', 'I will ask for more time',
     '+5', '-5', '0', '0', '+5', '-10', '0', '0', '0', '+5'),
    (8, 1, 'Nueva herramienta', 'Ana', 1,
     'Una herramienta nueva podría ahorrarnos trabajo.', 'A new tool could save us work.',
     'Probémosla', 'Let us try it', 'Sigamos igual', 'Keep things as they are',
     '0', '0', '0', '0', '0', '0', '-5', '+5', '-5', '+10'),
    (9, 1, 'Celebración', 'Luis', 2,
     '¿Celebramos la entrega con todo el equipo?', 'Shall we celebrate the delivery with the whole team?',
     'Por supuesto', 'Of course', 'Volvamos al trabajo', 'Back to work',
     '0', '+5', '-5', '+5', '-10', '+10', '0', '0', '0', '0');

-- Inserted out of order on purpose: a level's cards come back by CardOrder.
INSERT INTO LevelEventCards (IdLevel, IdCard, CardOrder) VALUES
    (1, 1, 1),
    (1, 2, 2),
    (1, 3, 3),
    (2, 5, 2),
    (2, 4, 1),
    (2, 6, 3),
    (3, 7, 1),
    (3, 8, 2),
    (3, 9, 3);
