using Godot;

/*
	A node that groups a set of observables (e.g. a team's lobby variables) for the scripts that
	hold a reference to it.
*/

public partial class ObservableClasses_VariableFinder : Node
{
}
