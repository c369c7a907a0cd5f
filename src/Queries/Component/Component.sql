SELECT * FROM {0}Component WHERE ID = @componentID
