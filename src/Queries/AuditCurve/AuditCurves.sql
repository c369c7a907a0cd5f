SELECT * FROM {0}AuditCurve
