/*
 * Shows one leaderboard and the player's rank on it. SetupBoard records the board id, shows the
 * given score, logs a view and starts LoadBoard. LoadBoard is a coroutine that fetches the board
 * from the database and keeps only entries that have a score for this board. It then sorts them
 * high to low and assigns each one a rank. Close destroys the panel's object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;

public class BoardManager : MonoBehaviour
{
    public static BoardManager instance;
    public string boardId;
    public long rank;
    public List<UserEntry> entries = new List<UserEntry>();
    public Text rankText;
    public Text scoreText;

    void Awake()
    {
        instance = this;
    }

    public void SetupBoard(string boardId, int score)
    {
        this.boardId = boardId;
        scoreText.text = score.ToString();
        AnalyticHelper.Rank_View(FIRE_EVENT.Global_Rank_View, boardId);
        StartCoroutine(LoadBoard(score));
    }

    IEnumerator LoadBoard(int score)
    {
        Task<DataSnapshot> task = CoreUser.instance.db.Child("LeaderBoards").Child(boardId).GetValueAsync();
        // Polls once per frame instead of blocking, so the game keeps running while the read is
        // pending.
        while (!task.IsCompleted)
        {
            yield return null;
        }
        if (task.IsFaulted || task.IsCanceled)
        {
            // On failure or cancellation, the previous entries and rank text stay as they were.
            yield break;
        }
        entries.Clear();
        foreach (DataSnapshot child in task.Result.Children)
        {
            UserEntry entry = new UserEntry(child, boardId, 0);
            if (entry.scores.ContainsKey(boardId))
            {
                entries.Add(entry);
            }
        }
        // Sorts descending by this board's score, since b is compared against a.
        entries.Sort((a, b) => b.scores[boardId].CompareTo(a.scores[boardId]));
        // Equal scores share a rank; the player's rank is 1 + the number of higher scores.
        rank = 1;
        for (int i = 0; i < entries.Count; i++)
        {
            bool tie = i > 0 && entries[i].scores[boardId] == entries[i - 1].scores[boardId];
            // Scores 50, 40, 40 and 30 get ranks 1, 2, 2 and 4. A tie copies the previous rank;
            // any other entry takes its position.
            entries[i].ranks[boardId] = tie ? entries[i - 1].ranks[boardId] : i + 1;
            // A player scoring 40 against that list gets rank 2, since only 50 is higher.
            if (entries[i].scores[boardId] > score)
            {
                rank++;
            }
        }
        rankText.text = rank.ToString();
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
