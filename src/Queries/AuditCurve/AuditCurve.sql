SELECT * FROM {0}AuditCurve WHERE ID = @auditCurveID
