SELECT * FROM {0}AuditCurve WHERE TestCurveDB = @testCurveDB AND TestCurveID = @testCurveID
