/*
 * Reads and writes a game's level content and save data in the SQLite file GalviTraDB.db under
 * StreamingAssets, for use from a Unity scene. Awake builds the connection string, and each method
 * that touches the database opens its own short-lived connection with it, so no connection
 * outlives a call. Level cards come from EventCards joined to LevelEventCards, and their sprites
 * are resolved through the Sprites table and cached in a list indexed by sprite id. A play's total
 * time lives in Plays, while per-level scores, current card and level time live in PlaysLevels.
 * SaveNewCurrentGame forks a play into a new Plays row, copying the other levels' rows and the
 * play's log files, and level order for next-level and reset logic comes from
 * GamesLevels.LevelOrder within the play's game.
 */
using UnityEngine;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using TMPro;
using System.Data;
using System.IO;

public class ResourceManager : MonoBehaviour
{
    //Almacena los sprites cargados para evitar recargas innecesarias
    private List<Sprite> loadedSprites = new List<Sprite>();
    //Guardamos la conexión a la base de datos
    private string conn;
    //Almacena las cartas cargadas
    List<Card> loadedCards = new List<Card>();

    // Conectarse a la BD
    void Awake()
    {
        // Obtén la ruta correcta a la base de datos en StreamingAssets
        string dbPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");

        // Every query method builds its SqliteConnection from this string, so Awake must have run
        // before any of them is called; until then the string is null.
        conn = "URI=file:" + dbPath;
    }

    //Carga las cartas de la BD para un nivel
    public List<Card> LoadCardsForLevel(int levelId)
    {
        // The same list instance is cleared and refilled on every call and then returned, so a
        // list a caller got earlier is emptied and overwritten by the next call.
        loadedCards.Clear();
        
        // The inner join keeps only cards linked to the level in LevelEventCards, and ORDER BY
        // CardOrder fixes the order the cards are added in. A level with no linked cards gives an
        // empty list.
        string sqlQuery =
        "SELECT E.Id, E.Name, E.CharacterName, E.SpriteID, E.DialogueES, E.DialogueEN, E.AnswerRES, E.AnswerREN, E.AnswerLES, E.AnswerLEN, " +
        "E.AlignScoreL, E.AlignScoreR, E.EmpowerScoreL, E.EmpowerScoreR, E.EnergizeScoreL, E.EnergizeScoreR, E.DevelopScoreL, E.DevelopScoreR, E.GrowthScoreL, E.GrowthScoreR " +
        "FROM EventCards E INNER JOIN LevelEventCards L ON E.Id = L.IdCard WHERE L.IdLevel = @LevelId ORDER BY L.CardOrder";

        // The connection and reader stay open for the whole loop; the sprite lookup for each row
        // opens a second connection of its own.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sqlQuery;
                command.Parameters.Add(new SqliteParameter("@LevelId", levelId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Cards are created as ScriptableObject instances at runtime, one per row,
                        // and are not shared between calls.
                        Card card = ScriptableObject.CreateInstance<Card>();

                        // The reader indexes follow the column order of the SELECT above, so
                        // adding or reordering columns there means shifting every index below.
                        card.cardID = reader.GetInt32(0);    // "Id"
                        card.cardName = reader.GetString(1);     // "Name"
                        card.characterName = reader.GetString(2);// "CharacterName"
                        // El sprite se carga por Id usando "SpriteID"
                        card.sprite = LoadSpriteById(reader.GetInt32(3));
                        card.cardTextES = reader.GetString(4);   // "DialogueES"
                        card.cardTextEN = reader.GetString(5);   // "DialogueEN"
                        card.rightQuoteES = reader.GetString(6); // "AnswerRES"
                        card.rightQuoteEN = reader.GetString(7); // "AnswerREN"
                        card.leftQuoteES = reader.GetString(8);  // "AnswerLES"
                        card.leftQuoteEN = reader.GetString(9);  // "AnswerLEN"

                        //Valores para la autischola completa
                        // Convertir los valores de score de texto a int
                        card.sAlignLeft = reader.IsDBNull(10) ? 0 : (int.TryParse(reader.GetString(10), out int alignLeft) ? alignLeft : 0);
                        // Each score is read as text and parsed: a NULL column gives 0, "12" gives
                        // 12, and text that does not parse, such as "abc", also gives 0. Left-side
                        // scores come from the even columns 10, 12, 14, 16 and 18.
                        card.sEmpowerLeft = reader.IsDBNull(12) ? 0 : (int.TryParse(reader.GetString(12), out int empowerLeft) ? empowerLeft : 0);
                        card.sEnergizerLeft = reader.IsDBNull(14) ? 0 : (int.TryParse(reader.GetString(14), out int energizeLeft) ? energizeLeft : 0);
                        // DevelopScoreL, column 16, is what fills sKnowledgeLeft.
                        card.sKnowledgeLeft = reader.IsDBNull(16) ? 0 : (int.TryParse(reader.GetString(16), out int knowledgeLeft) ? knowledgeLeft : 0);
                        card.sGrowingLeft = reader.IsDBNull(18) ? 0 : (int.TryParse(reader.GetString(18), out int growingLeft) ? growingLeft : 0);

                        // Right-side scores come from the odd columns 11, 13, 15, 17 and 19, with
                        // DevelopScoreR, column 17, filling sKnowledgeRight.
                        card.sAlignRight = reader.IsDBNull(11) ? 0 : (int.TryParse(reader.GetString(11), out int alignRight) ? alignRight : 0);
                        card.sEmpowerRight = reader.IsDBNull(13) ? 0 : (int.TryParse(reader.GetString(13), out int empowerRight) ? empowerRight : 0);
                        card.sEnergizerRight = reader.IsDBNull(15) ? 0 : (int.TryParse(reader.GetString(15), out int energizeRight) ? energizeRight : 0);
                        card.sKnowledgeRight = reader.IsDBNull(17) ? 0 : (int.TryParse(reader.GetString(17), out int knowledgeRight) ? knowledgeRight : 0);
                        card.sGrowingRight = reader.IsDBNull(19) ? 0 : (int.TryParse(reader.GetString(19), out int growingRight) ? growingRight : 0);

                        // Cards are appended in reader order, so the list follows CardOrder.
                        loadedCards.Add(card);
                    }
                }
            }
        }

        // The returned reference is the loadedCards field itself, not a copy.
        return loadedCards;
    }

    //Carga los datos de una partida guardada
    // Método para cargar la información de una partida existente
    public Play LoadCurrentPlay(int playId)
    {
        // Stays null when no Plays row has this id, so callers must handle a null result.
        Play currentPlay = null;

        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Name, IdCurrentLevel FROM Plays WHERE Id = @playId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    // Only the first matching row is read; a play id is looked up by Id, so at
                    // most one row is expected.
                    if (reader.Read())
                    {
                        currentPlay = new Play(
                            playId,                        // Id de la partida
                            reader.GetString(0),           // Name
                            reader.GetInt32(1)             // IdCurrentLevel
                        );
                    }
                }
            }
        }

        return currentPlay;
    }

    public Dictionary<string, int> LoadCurrentScores(int playId, int levelId)
    {
        // When no PlaysLevels row exists for this play and level, the dictionary comes back empty
        // rather than with zero values.
        Dictionary<string, int> scores = new Dictionary<string, int>();

        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT ScoreAlign, ScoreEmpower, ScoreEnergize, ScoreKnowledge, ScoreGrowing FROM PlaysLevels WHERE IdPlay = @PlayId AND IdLevel = @LevelId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));
                command.Parameters.Add(new SqliteParameter("@LevelId", levelId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    // The keys are "Align", "Empower", "Energize", "Knowledge" and "Growing",
                    // filled from the five score columns in SELECT order.
                    if (reader.Read())
                    {
                        scores["Align"] = reader.GetInt32(0);
                        scores["Empower"] = reader.GetInt32(1);
                        scores["Energize"] = reader.GetInt32(2);
                        scores["Knowledge"] = reader.GetInt32(3);
                        scores["Growing"] = reader.GetInt32(4);
                    }
                }
            }
        }

        return scores;
    }

    //Carga sprite dado un ID de la BD
    // Método genérico para cargar sprite por ID
    private Sprite LoadSpriteById(int spriteId)
    {
        // Si el sprite ya está cargado y almacenado, devuelve la referencia
        if (spriteId >= 0 && spriteId < loadedSprites.Count && loadedSprites[spriteId] != null)
        {
            // Cache hit: the id is used directly as a list index, so negative ids never hit the
            // cache and always go to the database.
            return loadedSprites[spriteId];
        }

        // Cache miss: the sprite's resource path is read from the Sprites table.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Path FROM Sprites WHERE Id = @SpriteId";
                command.Parameters.Add(new SqliteParameter("@SpriteId", spriteId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string spritePath = reader.GetString(0);
                        // Resources.Load takes a path relative to a Resources folder and returns
                        // null when nothing of type Sprite is found there.
                        Sprite sprite = Resources.Load<Sprite>(spritePath);
                        if (sprite != null)
                        {
                            // Amplía la lista si es necesario
                            while (loadedSprites.Count <= spriteId)
                            {
                                // The list is padded with nulls up to the id so it can be indexed
                                // by id. For example, an empty list and id 3 gives four nulls,
                                // then slot 3 is set.
                                loadedSprites.Add(null);
                            }
                            loadedSprites[spriteId] = sprite;
                            return sprite;
                        }
                        else
                        {
                            // A failed load is not cached, so every later request for the same id
                            // queries the database and tries Resources.Load again.
                            Debug.LogError("Sprite not found at path: " + spritePath);
                        }
                    }
                }
            }
        }

        // Si el sprite no existe, puedes retornar null o un sprite por defecto
        return null;
    }

    //Guarda los datos de la partida actual
    public void SaveCurrentGame(int playId, int levelId, int currentCardId, int align, int empower, int energize, int knowledge, int growing, TimeSpan levelElapsedTime)
    {
        // Obtener el tiempo total de juego actual antes de sumar
        TimeSpan currentPlayTime = GetCurrentPlayTime(playId);

        // Sumar el tiempo transcurrido en el nivel al tiempo total del juego
        TimeSpan totalElapsedTime = currentPlayTime + levelElapsedTime;

        //Guardar el tiempo total de la partida actual
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            // The new total is the stored play time plus this level's elapsed time. For example, a
            // stored "01:10:00" plus 00:20:30 is written as "01:30:30", and 1 day 2 hours is
            // written as "1.02:00:00".
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                // The total time is stored as "hh:mm:ss" text, with "d." before it from a day on,
                // the same form GetCurrentPlayTime parses back.
                command.CommandText = @"
                UPDATE Plays 
                SET GameTime = @totalElapsedTime
                WHERE Id = @playId";

                command.Parameters.Add(new SqliteParameter("@totalElapsedTime", totalElapsedTime.ToString(totalElapsedTime.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss")));
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                // After the play's total time is written, SaveScores runs on its own connection to
                // update this level's PlaysLevels row. The two writes are separate, so the time
                // update stays even if the score update fails.
                command.ExecuteNonQuery();
            }
        }

        //Actualizar los puntajes
        SaveScores(playId, levelId, currentCardId, align, empower, energize, knowledge, growing, levelElapsedTime);
    }

    //Guarda los datos de la partida actual pero en una nueva partida.
    public int SaveNewCurrentGame(int playId, string playName, int levelId, int currentCardId, int align, int empower, int energize, int knowledge, int growing, TimeSpan levelElapsedTime)
    {
        // Stays -1 only if the insert path does not complete; on success it holds the new Plays
        // row id.
        int newPlayId = -1;
        // Obtener el tiempo total de juego actual antes de sumar
        TimeSpan currentPlayTime = GetCurrentPlayTime(playId);

        // Sumar el tiempo transcurrido en el nivel al tiempo total del juego
        TimeSpan totalElapsedTime = currentPlayTime + levelElapsedTime;

        // Obtener el IdUser de la partida
        int userId = GetUserIdFromPlay(playId);

        // Obtener el IdGame de la partida
        int gameId = GetGameIdFromPlay(playId);


        // The old play's time, user id and game id are all read before this connection opens, each
        // through its own connection, and the new row takes them over.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                // The new play is stored with the given name and current level, and with the old
                // play's time plus this level's elapsed time in the same text form SaveCurrentGame
                // uses.
                command.CommandText = @"
                INSERT INTO Plays (IdUser, IdGame, Name, IdCurrentLevel, GameTime)
                VALUES (@userId, @gameId, @playName, @levelId, @totalElapsedTime)";

                command.Parameters.Add(new SqliteParameter("@playName", playName));
                command.Parameters.Add(new SqliteParameter("@levelId", levelId));
                command.Parameters.Add(new SqliteParameter("@totalElapsedTime", totalElapsedTime.ToString(totalElapsedTime.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss"))); // Añadir el tiempo total de juego
                command.Parameters.Add(new SqliteParameter("@userId", userId));
                command.Parameters.Add(new SqliteParameter("@gameId", gameId));

                command.ExecuteNonQuery();

                //Obtenemos el nuevo id de la partida guardada
                using (IDbCommand lastIdCommand = connection.CreateCommand())
                {
                    // last_insert_rowid() reports the last insert made on the same connection, so
                    // it has to run here on this connection right after the INSERT to get the new
                    // play's id.
                    lastIdCommand.CommandText = "SELECT last_insert_rowid()";
                    // The new id then drives three steps in order: copying the old play's other
                    // levels, inserting a fresh row for the current level with the passed scores,
                    // and copying the log files.
                    newPlayId = Convert.ToInt32(lastIdCommand.ExecuteScalar());

                    //Copiar los niveles ya jugados y sus datos
                    CopyPlayedLevels(playId, newPlayId, levelId);

                    //Añadir los puntajes del level actual a la nueva partida
                    createScores(newPlayId, levelId, currentCardId, align, empower, energize, knowledge, growing, levelElapsedTime);

                    //Copiar los logs de la partida actual a la nueva partida
                    CopyLogFiles(playId, newPlayId);
                }
            }
        }
        return newPlayId;
    }

    //Método para obtener los datos de los niveles de la partida que se quiere copiar y asignarselos a la partida nueva
    public void CopyPlayedLevels(int fromPlayId, int toPlayId, int currentLevelId)
    {
        // Copies every PlaysLevels row of the source play except the current level, giving each
        // copy the target play id and keeping its scores, card and time.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                // The current level is excluded because createScores inserts that level's row
                // afterwards with the live values; copying it too would leave two rows for the
                // same play and level.
                command.CommandText = @"
                INSERT INTO PlaysLevels (
                    IdPlay, IdLevel, IdCurrentCard, ScoreAlign, ScoreEmpower,
                    ScoreEnergize, ScoreKnowledge, ScoreGrowing, GameTime
                )
                SELECT 
                    @toPlayId, IdLevel, IdCurrentCard, ScoreAlign, ScoreEmpower,
                    ScoreEnergize, ScoreKnowledge, ScoreGrowing, GameTime
                FROM PlaysLevels
                WHERE IdPlay = @fromPlayId AND IdLevel != @currentLevelId";

                command.Parameters.Add(new SqliteParameter("@toPlayId", toPlayId));
                command.Parameters.Add(new SqliteParameter("@fromPlayId", fromPlayId));
                command.Parameters.Add(new SqliteParameter("@currentLevelId", currentLevelId));

                command.ExecuteNonQuery();
            }
        }
    }

    //Método para copiar los logs de la partida
    public void CopyLogFiles(int fromPlayId, int toPlayId)
    {
        // Log files are looked up in a Logs folder under Application.dataPath, not under the
        // database's StreamingAssets folder.
        string logPath = Application.dataPath + "/Logs";

        if (!Directory.Exists(logPath))
        {
            // With no Logs folder there is nothing to copy, and the method returns without
            // creating one.
            return;
        }

        // Obtener todos los archivos de log de la partida original
        string[] logFiles = Directory.GetFiles(logPath, $"Play_{fromPlayId}_Level_*.txt");

        foreach (string logFile in logFiles)
        {
            // Crear el nuevo nombre del archivo para la nueva partida
            string fileName = Path.GetFileName(logFile);
            // The play prefix in the file name is swapped for the new id. For example,
            // Play_4_Level_2.txt copied to play 9 becomes Play_9_Level_2.txt in the same folder,
            // and an existing file of that name is overwritten.
            string newFileName = fileName.Replace($"Play_{fromPlayId}_", $"Play_{toPlayId}_");

            // Copiar el archivo a la nueva ruta
            File.Copy(logFile, Path.Combine(logPath, newFileName), true);
        }
    }

    /// <summary>
    /// Inserts a new PlaysLevels row rather than updating one, so it is meant for a play that has
    /// no row yet for this level, as in the new play built by SaveNewCurrentGame.
    /// </summary>
    private void createScores(int playId, int levelId, int currentCardId, int align, int empower, int energize, int knowledge, int growing, TimeSpan levelElapsedTime)
    {
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                INSERT INTO PlaysLevels (IdPlay, IdLevel, IdCurrentCard, ScoreAlign, ScoreEmpower, ScoreEnergize, ScoreKnowledge, ScoreGrowing, GameTime)
                VALUES (@playId, @levelId, @currentCardId, @align, @empower, @energize, @knowledge, @growing, @gameTime)";

                command.Parameters.Add(new SqliteParameter("@playId", playId));
                command.Parameters.Add(new SqliteParameter("@levelId", levelId));
                command.Parameters.Add(new SqliteParameter("@currentCardId", currentCardId));
                command.Parameters.Add(new SqliteParameter("@align", align));
                command.Parameters.Add(new SqliteParameter("@empower", empower));
                command.Parameters.Add(new SqliteParameter("@energize", energize));
                command.Parameters.Add(new SqliteParameter("@knowledge", knowledge));
                command.Parameters.Add(new SqliteParameter("@growing", growing));
                // The level time is written as "hh:mm:ss" text, the same form
                // GetCurrentLevelPlayTime parses back.
                command.Parameters.Add(new SqliteParameter("@gameTime", levelElapsedTime.ToString(@"hh\:mm\:ss")));

                command.ExecuteNonQuery();
            }
        }
    }

    //Ampliación para guardar el tiempo de cada nivel en la partida actual
    public void SaveScores(int playId, int levelId, int cardId, int align, int empower, int energize, int knowledge, int growing, TimeSpan levelElapsedTime)
    {
        // Overwrites this level's five scores, current card and level time for the play; the level
        // time replaces the stored one instead of adding to it.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                // An UPDATE changes only an existing row, so when the play has no PlaysLevels row
                // for this level nothing is written and no row is created.
                command.CommandText = @"
                    UPDATE PlaysLevels 
                    SET ScoreAlign = @Align, 
                        ScoreEmpower = @Empower, 
                        ScoreEnergize = @Energize, 
                        ScoreKnowledge = @Knowledge, 
                        ScoreGrowing = @Growing, 
                        IdCurrentCard = @currentCardId,
                        GameTime = @GameTime
                    WHERE IdPlay = @PlayId AND IdLevel = @LevelId";

                command.Parameters.Add(new SqliteParameter("@Align", align));
                command.Parameters.Add(new SqliteParameter("@Empower", empower));
                command.Parameters.Add(new SqliteParameter("@Energize", energize));
                command.Parameters.Add(new SqliteParameter("@Knowledge", knowledge));
                command.Parameters.Add(new SqliteParameter("@Growing", growing));
                command.Parameters.Add(new SqliteParameter("@currentCardId", cardId));
                command.Parameters.Add(new SqliteParameter("@PlayId", playId));
                command.Parameters.Add(new SqliteParameter("@LevelId", levelId));
                command.Parameters.Add(new SqliteParameter("@GameTime", levelElapsedTime.ToString(@"hh\:mm\:ss")));

                command.ExecuteNonQuery();
            }
        }
    }

    //Método para obtener el tiempo del juego de la partida actual
    public TimeSpan GetCurrentPlayTime(int playId)
    {
        // Reads the play's total time text from Plays, which SaveCurrentGame adds to on each save.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT GameTime FROM Plays WHERE Id = @playId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // TimeSpan.Parse accepts both "hh:mm:ss" and the "d.hh:mm:ss" form written
                        // once the total passes a day.
                        return TimeSpan.Parse(reader.GetString(0));  // Convertir la cadena "hh:mm:ss" en TimeSpan
                    }
                }
            }
        }
        // A missing play gives zero, so a save for an unknown play id starts its total from this
        // level's time alone.
        return TimeSpan.Zero;
    }

    public TimeSpan GetCurrentLevelPlayTime(int playId, int levelId)
    {
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT GameTime FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @levelId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));
                command.Parameters.Add(new SqliteParameter("@levelId", levelId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL GameTime is read as "00:00:00", so it comes back as zero like a
                        // missing row.
                        return TimeSpan.Parse(reader.IsDBNull(0) ? "00:00:00" : reader.GetString(0)); // Convertir la cadena "hh:mm:ss" en TimeSpan
                    }
                }
            }
        }
        return TimeSpan.Zero;
    }

    //Get level dado el id del level
    public Level getLevel(int levelId)
    {
        // Stays null when no Levels row matches, after the warning below is logged.
        Level level = null;

        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Name FROM Levels WHERE Id = @LevelId";
                command.Parameters.Add(new SqliteParameter("@LevelId", levelId));

                using (IDataReader reader = command.ExecuteReader()) 
                {
                    if (reader.Read())
                    {
                        // A level row with a NULL name still yields a Level, named "Unnamed
                        // Level".
                        string name = reader.IsDBNull(0) ? "Unnamed Level" : reader.GetString(0);
                        level = new Level(levelId, name);
                    }
                    else
                    {
                        Debug.LogWarning($"[ResourceManager] No se encontró el nivel con Id = {levelId}");
                    }
                }
            }
        }

        return level;
    }


    //Método para resetear el progreso de un nivel seleccionado
    public void ResetCurrentLevelProgress(int playId, int levelId)
    {
        // All reads and updates of the reset run on this one connection, one after another.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            // Obtener el IdGame de la partida
            int gameId = 0;
            using (IDbCommand gameCommand = connection.CreateCommand())
            {
                gameCommand.CommandText = "SELECT IdGame FROM Plays WHERE Id = @playId";
                gameCommand.Parameters.Add(new SqliteParameter("@playId", playId));

                using (IDataReader reader = gameCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // When the play is missing, gameId stays 0 and the later lookups run
                        // against game 0.
                        gameId = reader.GetInt32(0);
                    }
                }
            }

            // Obtener el orden del nivel en GamesLevels
            int order = 0;
            using (IDbCommand orderCommand = connection.CreateCommand())
            {
                // The level's position comes from GamesLevels for the play's own game, so the same
                // level can sit at a different order in another game.
                orderCommand.CommandText = "SELECT LevelOrder FROM GamesLevels WHERE IdLevel = @levelId and IdGame = @gameId";
                orderCommand.Parameters.Add(new SqliteParameter("@levelId", levelId));
                orderCommand.Parameters.Add(new SqliteParameter("@gameId", gameId));

                using (IDataReader reader = orderCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // When the level is not in the game, order stays 0, which takes the
                        // copy-from-previous branch below.
                        order = reader.GetInt32(0);
                    }
                }
            }

            // Nivel anterior en el orden del juego
            int previousLevelId = 0;
            using (IDbCommand previousCommand = connection.CreateCommand())
            {
                // Picks the level with the highest LevelOrder below this one. For example, with
                // orders 1, 2 and 5 and a level at order 5, the level at order 2 is chosen; with
                // none lower, previousLevelId stays 0.
                previousCommand.CommandText = "SELECT IdLevel FROM GamesLevels WHERE IdGame = @gameId AND LevelOrder < @order ORDER BY LevelOrder DESC LIMIT 1";
                previousCommand.Parameters.Add(new SqliteParameter("@gameId", gameId));
                previousCommand.Parameters.Add(new SqliteParameter("@order", order));

                using (IDataReader reader = previousCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        previousLevelId = reader.GetInt32(0);
                    }
                }
            }

            // Actualizar progreso en PlaysLevels
            using (IDbCommand updateCommand = connection.CreateCommand())
            {
                // The current card goes back to 0, which is also the value GetCurrentCardId
                // returns when no row exists.
                updateCommand.CommandText = @"
                UPDATE PlaysLevels
                SET IdCurrentCard = 0
                WHERE IdPlay = @playId AND IdLevel = @levelId";

                updateCommand.Parameters.Add(new SqliteParameter("@playId", playId));
                updateCommand.Parameters.Add(new SqliteParameter("@levelId", levelId));
                updateCommand.ExecuteNonQuery();
            }

            // Si el nivel tiene orden 1, restablecer a 50 en todos los campos y el tiempo a cero
            if (order == 1)
            {
                // The level at order 1 has no earlier level to inherit from, so its five scores go
                // back to 50 each and its time to zero.
                using (IDbCommand resetCommand = connection.CreateCommand())
                {
                    resetCommand.CommandText = @"
                    UPDATE PlaysLevels 
                    SET ScoreAlign = 50, 
                        ScoreEmpower = 50, 
                        ScoreEnergize = 50, 
                        ScoreKnowledge = 50, 
                        ScoreGrowing = 50,
                        GameTime = @gameTime
                    WHERE IdPlay = @playId AND IdLevel = @levelId";

                    resetCommand.Parameters.Add(new SqliteParameter("@playId", playId));
                    resetCommand.Parameters.Add(new SqliteParameter("@levelId", levelId));
                    // The time is passed as a TimeSpan value, not as the "hh:mm:ss" text the save
                    // methods write.
                    resetCommand.Parameters.Add(new SqliteParameter("@gameTime", TimeSpan.Zero)); // ⚡ gameTime a cero
                    resetCommand.ExecuteNonQuery();
                }
            }
            else
            {
                // Copiar los scores del nivel anterior y resetear el tiempo del nivel
                using (IDbCommand updateScoreCommand = connection.CreateCommand())
                {
                    // Other levels take the scores stored in this play for the level before this
                    // one in the game's LevelOrder.
                    updateScoreCommand.CommandText = @"
                    UPDATE PlaysLevels 
                    SET ScoreAlign = (SELECT ScoreAlign FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @previousLevelId),
                        ScoreEmpower = (SELECT ScoreEmpower FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @previousLevelId),
                        ScoreEnergize = (SELECT ScoreEnergize FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @previousLevelId),
                        ScoreKnowledge = (SELECT ScoreKnowledge FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @previousLevelId),
                        ScoreGrowing = (SELECT ScoreGrowing FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @previousLevelId),
                        GameTime =  @gameTime
                    WHERE IdPlay = @playId AND IdLevel = @levelId";

                    updateScoreCommand.Parameters.Add(new SqliteParameter("@playId", playId));
                    updateScoreCommand.Parameters.Add(new SqliteParameter("@levelId", levelId));
                    // When no previous level exists or the play has no row for it, each scalar
                    // subquery finds no row and yields NULL for that score.
                    updateScoreCommand.Parameters.Add(new SqliteParameter("@previousLevelId", previousLevelId));
                    updateScoreCommand.Parameters.Add(new SqliteParameter("@gameTime", TimeSpan.Zero)); // ⚡ gameTime a cero
                    updateScoreCommand.ExecuteNonQuery();
                }
            }
        }
    }

    // Obtener el currentCardId dado un level y un play
    public int GetCurrentCardId(int playId, int levelId)
    {
        // Stays 0 when the play has no row for this level.
        int cardId = 0;

        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT IdCurrentCard FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @levelId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));
                command.Parameters.Add(new SqliteParameter("@levelId", levelId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        cardId = reader.GetInt32(0);
                    }
                }
            }
        }

        return cardId;
    }

    // Verifica si el puntaje es suficiente para entrar en el top 10
    public bool IsScoreInTop10(int score)
    {
        // Counts ranking entries with a strictly higher score, so ties do not push a score out.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM Ranking WHERE Score > @score";
                command.Parameters.Add(new SqliteParameter("@score", score));

                int count = Convert.ToInt32(command.ExecuteScalar());
                // For example, 9 higher entries gives true and 10 gives false; an empty Ranking
                // table gives a count of 0 and true.
                return count < 10;
            }
        }
    }

    // Guarda el score en la tabla Ranking con la fecha actual
    public void SaveScoreToRanking(int playId, string gameTime, int score)
    {
        // Takes the user id and play name from Plays, then writes them with the score and time
        // into Ranking.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                // Obtener idUser y name del juego
                command.CommandText = "SELECT IdUser, Name FROM Plays WHERE Id = @playId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    // The insert runs only when the play exists; for an unknown play id nothing is
                    // written and no error is raised.
                    if (reader.Read())
                    {
                        int idUser = reader.GetInt32(0);
                        string namePlay = reader.GetString(1);

                        // Insertar el score en Ranking con la fecha actual
                        using (IDbCommand insertCommand = connection.CreateCommand())
                        {
                            // The insert uses the same connection as the reader that is still open
                            // on the play row.
                            insertCommand.CommandText = @"
                                INSERT INTO Ranking (IdUser, NamePlay, Score, GameTime, CreatedAt)
                                VALUES (@userId, @namePlay, @score, @gameTime, @date)";

                            insertCommand.Parameters.Add(new SqliteParameter("@userId", idUser));
                            insertCommand.Parameters.Add(new SqliteParameter("@namePlay", namePlay));
                            insertCommand.Parameters.Add(new SqliteParameter("@score", score));
                            insertCommand.Parameters.Add(new SqliteParameter("@gameTime", gameTime));
                            // CreatedAt is the device's local time as "yyyy-MM-dd HH:mm:ss" text,
                            // while gameTime is stored as the caller passed it.
                            insertCommand.Parameters.Add(new SqliteParameter("@date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                            insertCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }


    //Obtener el siguiente nivel para el play actual
    public int GetNextLevelId(int playId)
    {
        // Finds the level that follows the play's current level by LevelOrder within the play's
        // game, returning -1 when none does.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            // Obtener IdCurrentLevel y IdGame del play
            int idCurrentLevel = 0, idGame = 0;
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT IdCurrentLevel, IdGame FROM Plays WHERE Id = @playId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // When the play is missing, both ids stay 0.
                        idCurrentLevel = reader.GetInt32(0);
                        idGame = reader.GetInt32(1);
                    }
                }
            }

            // Obtener LevelOrder del nivel actual
            int currentOrder = -1;
            // If the current level is not listed for this game, currentOrder stays -1.
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT LevelOrder FROM GamesLevels WHERE IdGame = @gameId AND IdLevel = @levelId";
                command.Parameters.Add(new SqliteParameter("@gameId", idGame));
                command.Parameters.Add(new SqliteParameter("@levelId", idCurrentLevel));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // LevelOrder of the play's current level, the lower bound for the
                        // next-level search.
                        currentOrder = reader.GetInt32(0);
                    }
                }
            }

            // Obtener siguiente nivel en el orden correcto
            using (IDbCommand command = connection.CreateCommand())
            {
                // Returns the lowest LevelOrder above the current one. For example, with orders 1,
                // 2 and 3 and the current level at 2, the level at 3 is returned, and at 3 the
                // result is -1. With currentOrder -1, the game's first level is returned.
                command.CommandText = "SELECT IdLevel FROM GamesLevels WHERE IdGame = @gameId AND LevelOrder > @currentOrder ORDER BY LevelOrder ASC LIMIT 1";

                command.Parameters.Add(new SqliteParameter("@gameId", idGame));
                command.Parameters.Add(new SqliteParameter("@currentOrder", currentOrder));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt32(0);
                    }
                }
            }

            // No hay un siguiente nivel
            return -1;
        }
    }

    // Obtener el userId dado un playId
    public int GetUserIdFromPlay(int playId)
    {
        // Used by SaveNewCurrentGame to give the new play the same user as the old one.
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT IdUser FROM Plays WHERE Id = @playId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                // When no row matches, ExecuteScalar returns null, which Convert.ToInt32 turns
                // into 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    // Obtener el gameId dado un playId
    public int GetGameIdFromPlay(int playId)
    {
        using (IDbConnection connection = new SqliteConnection(conn))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT IdGame FROM Plays WHERE Id = @playId";
                command.Parameters.Add(new SqliteParameter("@playId", playId));

                // As with the user id, a missing play gives null from ExecuteScalar and thus 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
