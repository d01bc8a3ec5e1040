/*
 * Creates a fixed set of named ProfilerScope objects when the class loads, and keeps each one both
 * in its own public field and in one shared static list.
 */
using System.Collections;

public class Profiler {
	/// <summary>
	/// Declared above the scope fields because static initializers run in text order; below them,
	/// NewScope would add to a null list.
	/// </summary>
	static ArrayList scopes = new ArrayList();
	public static int tikCounter = 0;
	public static ProfilerScope level = NewScope("lv");
	public static ProfilerScope levelEnemies = NewScope("Eu");
	public static ProfilerScope levelRemoveEnemies = NewScope("Er");
	public static ProfilerScope insertEnemies = NewScope("Ea");
	public static ProfilerScope levelUI = NewScope("ui");
	public static ProfilerScope input = NewScope("in");
	public static ProfilerScope animator = NewScope("Au");
	public static ProfilerScope animatorAction = NewScope("Ar");
	public static ProfilerScope road = NewScope("rd");
	public static ProfilerScope debugOutput = NewScope("db");
	
	static ProfilerScope NewScope(string name) {
		ProfilerScope scope = new ProfilerScope();
		scope.name = name;
		scopes.Add(scope);
		return scope;
	}
}
