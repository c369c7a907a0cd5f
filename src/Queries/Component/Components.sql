SELECT * FROM {0}Component
