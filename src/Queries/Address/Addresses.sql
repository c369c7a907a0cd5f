SELECT * FROM {0}Address
