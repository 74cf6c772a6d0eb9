// Client script of the TreeGrid server control, embedded in its assembly as a web resource.
// Each grid writes <ClientID>_NodesRelation (its nodes' td ids and expand states, nested as the
// tree is) and the data object named by ClientDataObjectID, whose members the functions here use.
