// Stand-in for the Dialogue System's database: actors and conversations (lines with their sequences) read from src/Data/Dialogue.json, and the line (Subtitle) shown from it.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DatabaseManager
    {
        public const string FileName = "Dialogue.json";

        private DialogueDatabase database;

        public DialogueDatabase DefaultDatabase => database ??= Load();

        private static DialogueDatabase Load()
        {
            string path = Path.Combine(Engine.DataPath, FileName);
            // Reads the database as JSON from Engine.DataPath; a missing file, or one that
            // deserialises to null, gives an empty database. The Dialogue System itself uses a
            // database asset assigned in the scene.
            if (File.Exists(path)) return JsonConvert.DeserializeObject<DialogueDatabase>(File.ReadAllText(path)) ?? new DialogueDatabase();
            Debug.LogError("Dialogue System: database " + FileName + " not found");
            return new DialogueDatabase();
        }

    }

    public class DialogueDatabase
    {
        public List<Actor> actors = new List<Actor>();

        [JsonProperty] internal List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id) => actors.Find(a => a.id == id);

        internal Conversation GetConversation(string title) => conversations.Find(c => c.title == title);
    }

    public class Actor
    {
        [JsonProperty] internal int id;

        [JsonProperty] public string Name { get; internal set; }

        [JsonProperty] public bool IsPlayer { get; internal set; }
    }

    internal class Conversation
    {
        public string title;
        public List<DialogueEntry> entries = new List<DialogueEntry>();
    }

    public class DialogueEntry
    {
        [JsonProperty] public int ActorID { get; internal set; }

        [JsonProperty] internal string text;

        [JsonProperty] internal string sequence;
    }

    public class Subtitle
    {
        public readonly DialogueEntry dialogueEntry;
        public readonly FormattedText formattedText;

        internal Subtitle(DialogueEntry entry)
        {
            dialogueEntry = entry;
            formattedText = new FormattedText(entry.text);
        }
    }

    public class FormattedText
    {
        public readonly string text;

        internal FormattedText(string text) => this.text = text ?? "";
    }

    public class Response
    {
    }
}
