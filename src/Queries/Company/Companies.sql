SELECT * FROM {0}Company
