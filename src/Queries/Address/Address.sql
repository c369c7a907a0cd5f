SELECT * FROM {0}Address WHERE ID = @addressID
